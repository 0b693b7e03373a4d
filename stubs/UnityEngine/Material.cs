// Stand-in for UnityEngine.Material, MaterialPropertyBlock, Shader and ShaderVariantCollection: properties kept by id.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private static readonly int ColorId = Shader.PropertyToID("_Color");
		private static readonly int MainTexId = Shader.PropertyToID("_MainTex");
		private static readonly int MainTexStId = Shader.PropertyToID("_MainTex_ST");

		private readonly Dictionary<int, object> _properties;

		// A blank placeholder, as made for missing art.
		private Material()
			: this((Shader)null)
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
			_properties = new Dictionary<int, object>();
			renderQueue = -1;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			_properties = new Dictionary<int, object>(source._properties);
			name = source.name;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; }

		public Color color
		{
			get { return GetColor(ColorId); }
			set { SetColor(ColorId, value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture(MainTexId); }
			set { SetTexture(MainTexId, value); }
		}

		public Vector2 mainTextureScale
		{
			get
			{
				Vector4 st = GetVector(MainTexStId);
				return new Vector2(st.x, st.y);
			}
			set
			{
				Vector4 st = GetVector(MainTexStId);
				SetVector(MainTexStId, new Vector4(value.x, value.y, st.z, st.w));
			}
		}

		public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
		/// <summary>
		/// This is true only for ids already set on this material. Unity's HasProperty checks
		/// whether the material's shader declares the property, whether or not a value was set.
		/// </summary>
		public bool HasProperty(int nameID) { return _properties.ContainsKey(nameID); }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { _properties[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return Get(nameID, 0f); }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { _properties[nameID] = value; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return Get(nameID, Color.white); }

		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { _properties[nameID] = value; }
		public Vector4 GetVector(int nameID) { return nameID == MainTexStId ? Get(nameID, new Vector4(1f, 1f, 0f, 0f)) : Get(nameID, Vector4.zero); }

		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { _properties[nameID] = value; }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }

		public void SetMatrix(int nameID, Matrix4x4 value) { _properties[nameID] = value; }

		private T Get<T>(int nameID, T fallback)
		{
			object value;
			if (_properties.TryGetValue(nameID, out value) && value is T)
			{
				return (T)value;
			}
			return fallback;
		}
	}

	// Per-renderer property overrides, kept by id.
	public class MaterialPropertyBlock
	{
		private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

		public bool isEmpty { get { return _properties.Count == 0; } }

		public void Clear() { _properties.Clear(); }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { _properties[nameID] = value; }
		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { _properties[nameID] = value; }

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			_properties.Clear();
			foreach (KeyValuePair<int, object> pair in other._properties)
			{
				_properties[pair.Key] = pair.Value;
			}
		}
	}

	// A shader by name; no code runs on it here.
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		public static int PropertyToID(string name)
		{
			lock (Ids)
			{
				int id;
				if (!Ids.TryGetValue(name, out id))
				{
					id = Ids.Count + 1;
					Ids[name] = id;
				}
				return id;
			}
		}
	}

	public class ShaderVariantCollection : Object
	{
		/// <summary>
		/// The empty body compiles and warms up nothing. Unity's WarmUp prewarms every shader
		/// variant in the collection.
		/// </summary>
		public void WarmUp()
		{
		}
	}
}
