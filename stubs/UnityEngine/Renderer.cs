// Stand-in for UnityEngine.Renderer and its kinds, MeshFilter, Mesh and Light: they keep what is set; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] _sharedMaterials = new Material[0];
		private bool _instanced;
		private MaterialPropertyBlock _block;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;

		public Material sharedMaterial
		{
			get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
			set
			{
				if (_sharedMaterials.Length == 0)
				{
					_sharedMaterials = new Material[1];
				}
				_sharedMaterials[0] = value;
				_instanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_sharedMaterials.Clone(); }
			set
			{
				_sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
				_instanced = false;
			}
		}

		// Reading material(s) gives this renderer its own copies, as the engine does.
		public Material material
		{
			get
			{
				Instance();
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				_instanced = true;
			}
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return sharedMaterials;
			}
			set
			{
				sharedMaterials = value;
				_instanced = true;
			}
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			_block = new MaterialPropertyBlock();
			_block.CopyFrom(properties);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			if (_block == null)
			{
				dest.Clear();
			}
			else
			{
				dest.CopyFrom(_block);
			}
		}

		private void Instance()
		{
			if (_instanced)
			{
				return;
			}
			for (int i = 0; i < _sharedMaterials.Length; i++)
			{
				if (_sharedMaterials[i] != null)
				{
					Material copy = new Material(_sharedMaterials[i]);
					copy.name = _sharedMaterials[i].name + " (Instance)";
					_sharedMaterials[i] = copy;
				}
			}
			_instanced = true;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		// A new line has the engine's two points.
		private readonly List<Vector3> _positions = new List<Vector3> { Vector3.zero, Vector3.forward };

		public float widthMultiplier { get; set; } = 1f;

		public int positionCount
		{
			get { return _positions.Count; }
			set
			{
				while (_positions.Count > value)
				{
					_positions.RemoveAt(_positions.Count - 1);
				}
				while (_positions.Count < value)
				{
					_positions.Add(Vector3.zero);
				}
			}
		}

		public void SetVertexCount(int count)
		{
			positionCount = count;
		}

		public void SetPosition(int index, Vector3 position)
		{
			_positions[index] = position;
		}

		public void SetPositions(Vector3[] positions)
		{
			for (int i = 0; i < positions.Length && i < _positions.Count; i++)
			{
				_positions[i] = positions[i];
			}
		}
	}

	public class TrailRenderer : Renderer
	{
		// The trail holds no points here, so there is nothing to clear.
		public void Clear()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	/// <summary>
	/// Mesh is an empty shell here, with none of Unity's vertex, index or bounds data, so nothing
	/// can be read from it.
	/// </summary>
	public class Mesh : Object
	{
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public LightShadows shadows { get; set; }
	}
}
