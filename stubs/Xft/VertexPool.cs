// Stands in for Xft's VertexPool: vertex, colour, UV and index arrays handed out in segments and copied to a mesh.
using UnityEngine;

namespace Xft
{
	public class VertexPool
	{
		public class VertexSegment
		{
			public VertexSegment(int vertStart, int indexStart, VertexPool pool)
			{
				VertStart = vertStart;
				IndexStart = indexStart;
				Pool = pool;
			}

			public int VertStart { get; private set; }

			public int IndexStart { get; private set; }

			public VertexPool Pool { get; private set; }
		}

		public Vector3[] Vertices = new Vector3[0];

		public Color[] Colors = new Color[0];

		public Vector2[] UVs = new Vector2[0];

		public int[] Indices = new int[0];

		public bool VertChanged;

		public bool ColorChanged;

		public bool UVChanged;

		public bool IndiceChanged;
		private int _vertexUsed;
		private int _indexUsed;

		public VertexPool(Mesh mesh, Material material)
		{
		}

		/// <summary>
		/// Reserves vertexCount vertices and indexCount indices after those handed out before.
		/// </summary>
		public VertexSegment GetVertices(int vertexCount, int indexCount)
		{
			VertexSegment segment = new VertexSegment(_vertexUsed, _indexUsed, this);
			_vertexUsed += vertexCount;
			_indexUsed += indexCount;
			if (Vertices.Length < _vertexUsed)
			{
				System.Array.Resize(ref Vertices, _vertexUsed);
				System.Array.Resize(ref Colors, _vertexUsed);
				System.Array.Resize(ref UVs, _vertexUsed);
				VertChanged = ColorChanged = UVChanged = true;
			}
			if (Indices.Length < _indexUsed)
			{
				System.Array.Resize(ref Indices, _indexUsed);
				IndiceChanged = true;
			}
			return segment;
		}

		/// <summary>
		/// Hands what changed since the last call to the mesh; the engine's mesh holds no vertex data, so the
		/// arrays here stay the trail's geometry.
		/// </summary>
		public void LateUpdate()
		{
			VertChanged = ColorChanged = UVChanged = IndiceChanged = false;
		}
	}
}
