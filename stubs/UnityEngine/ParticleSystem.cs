// Stand-in for UnityEngine.ParticleSystem: play state and module settings kept; no particles are simulated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private readonly ShapeData _shape = new ShapeData();
		private readonly EmissionData _emission = new EmissionData();
		private readonly ColorOverLifetimeData _colorOverLifetime = new ColorOverLifetimeData();
		private readonly TriggerData _trigger = new TriggerData();

		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public bool isPlaying { get; private set; }
		public bool isEmitting { get; private set; }

		public ShapeModule shape { get { return new ShapeModule(_shape); } }
		public EmissionModule emission { get { return new EmissionModule(_emission); } }
		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(_colorOverLifetime); } }
		public TriggerModule trigger { get { return new TriggerModule(_trigger); } }

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system.isPlaying = true;
				system.isEmitting = true;
			}
		}

		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system.isPlaying = false;
				system.isEmitting = false;
			}
		}

		// No particles are alive here, so there is nothing to clear.
		public void Clear(bool withChildren = true)
		{
		}

		public int GetParticles(Particle[] particles)
		{
			return 0;
		}

		public void SetParticles(Particle[] particles, int size)
		{
		}

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (withChildren)
			{
				return GetComponentsInChildren<ParticleSystem>(true);
			}
			return new[] { this };
		}

		private class ShapeData
		{
			public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
			public ParticleSystemMeshShapeType meshShapeType;
			public MeshRenderer meshRenderer;
			public SkinnedMeshRenderer skinnedMeshRenderer;
			public float normalOffset;
			public bool useMeshColors = true;
		}

		private class EmissionData
		{
			public bool enabled = true;
			public Burst[] bursts = new Burst[0];
		}

		private class ColorOverLifetimeData
		{
			public bool enabled;
			public MinMaxGradient color = new MinMaxGradient(new Gradient());
		}

		private class TriggerData
		{
			public bool enabled;
			public ParticleSystemOverlapAction enter;
			public ParticleSystemOverlapAction exit;
			public ParticleSystemOverlapAction inside;
			public ParticleSystemOverlapAction outside;
			public readonly List<Component> colliders = new List<Component>();
		}

		// Modules are views on their system: a copy writes through, as in the engine.
		public struct ShapeModule
		{
			private readonly ShapeData _data;

			internal ShapeModule(object data)
			{
				_data = (ShapeData)data;
			}

			public ParticleSystemShapeType shapeType { get { return _data.shapeType; } set { _data.shapeType = value; } }
			public ParticleSystemMeshShapeType meshShapeType { get { return _data.meshShapeType; } set { _data.meshShapeType = value; } }
			public MeshRenderer meshRenderer { get { return _data.meshRenderer; } set { _data.meshRenderer = value; } }
			public SkinnedMeshRenderer skinnedMeshRenderer { get { return _data.skinnedMeshRenderer; } set { _data.skinnedMeshRenderer = value; } }
			public float normalOffset { get { return _data.normalOffset; } set { _data.normalOffset = value; } }
			public bool useMeshColors { get { return _data.useMeshColors; } set { _data.useMeshColors = value; } }
		}

		public struct EmissionModule
		{
			private readonly EmissionData _data;

			internal EmissionModule(object data)
			{
				_data = (EmissionData)data;
			}

			public bool enabled { get { return _data.enabled; } set { _data.enabled = value; } }
			public int burstCount { get { return _data.bursts.Length; } }

			public int GetBursts(Burst[] bursts)
			{
				int n = System.Math.Min(bursts.Length, _data.bursts.Length);
				System.Array.Copy(_data.bursts, bursts, n);
				return n;
			}

			public void SetBursts(Burst[] bursts)
			{
				_data.bursts = (Burst[])bursts.Clone();
			}
		}

		public struct ColorOverLifetimeModule
		{
			private readonly ColorOverLifetimeData _data;

			internal ColorOverLifetimeModule(object data)
			{
				_data = (ColorOverLifetimeData)data;
			}

			public bool enabled { get { return _data.enabled; } set { _data.enabled = value; } }
			public MinMaxGradient color { get { return _data.color; } set { _data.color = value; } }
		}

		public struct TriggerModule
		{
			private readonly TriggerData _data;

			internal TriggerModule(object data)
			{
				_data = (TriggerData)data;
			}

			public bool enabled { get { return _data.enabled; } set { _data.enabled = value; } }
			public ParticleSystemOverlapAction enter { get { return _data.enter; } set { _data.enter = value; } }
			public ParticleSystemOverlapAction exit { get { return _data.exit; } set { _data.exit = value; } }
			public ParticleSystemOverlapAction inside { get { return _data.inside; } set { _data.inside = value; } }
			public ParticleSystemOverlapAction outside { get { return _data.outside; } set { _data.outside = value; } }

			public void SetCollider(int index, Component collider)
			{
				while (_data.colliders.Count <= index)
				{
					_data.colliders.Add(null);
				}
				_data.colliders[index] = collider;
			}
		}

		public struct Burst
		{
			public Burst(float time, short minCount, short maxCount)
			{
				this.time = time;
				this.minCount = minCount;
				this.maxCount = maxCount;
			}

			public float time { get; set; }
			public short minCount { get; set; }
			public short maxCount { get; set; }
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
		}

		public struct MinMaxGradient
		{
			private readonly Gradient _gradient;

			public MinMaxGradient(Gradient gradient)
			{
				_gradient = gradient;
			}

			public Gradient gradient { get { return _gradient; } }

			public static implicit operator MinMaxGradient(Gradient gradient)
			{
				return new MinMaxGradient(gradient);
			}
		}
	}
}
