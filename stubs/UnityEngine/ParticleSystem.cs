// Stand-in for UnityEngine.ParticleSystem: module settings kept; no particles are simulated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		// Module settings live here, so a copy of the system gets its own.
		internal ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Cone;
		internal ParticleSystemMeshShapeType _meshShapeType;
		internal MeshRenderer _meshRenderer;
		internal SkinnedMeshRenderer _skinnedMeshRenderer;
		internal float _normalOffset;
		internal bool _useMeshColors = true;
		internal bool _emissionEnabled = true;
		internal Burst[] _bursts = new Burst[0];
		internal bool _colorOverLifetimeEnabled;
		internal MinMaxGradient _colorOverLifetime = new MinMaxGradient(new Gradient());
		internal bool _triggerEnabled;
		internal ParticleSystemOverlapAction _triggerEnter;
		internal ParticleSystemOverlapAction _triggerExit;
		internal ParticleSystemOverlapAction _triggerInside;
		internal ParticleSystemOverlapAction _triggerOutside;
		internal List<Component> _triggerColliders = new List<Component>();

		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float gravityModifier { get; set; }

		public ShapeModule shape { get { return new ShapeModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
		public TriggerModule trigger { get { return new TriggerModule(this); } }

		/// <summary>
		/// This does nothing in this stub. Unity's Play starts the system emitting, and with
		/// withChildren it also starts the child systems.
		/// </summary>
		public void Play(bool withChildren = true)
		{
		}

		/// <summary>
		/// Both arguments are ignored and nothing changes here. Unity's Stop halts emission, and
		/// with StopEmittingAndClear it also removes live particles.
		/// </summary>
		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
		}

		// No particles are alive here, so there is nothing to clear.
		public void Clear(bool withChildren = true)
		{
		}

		/// <summary>
		/// This always returns 0 and leaves the array untouched. Unity copies the live particles
		/// into the array and returns how many it copied.
		/// </summary>
		public int GetParticles(Particle[] particles)
		{
			return 0;
		}

		/// <summary>
		/// Both arguments are ignored here. Unity replaces the system's live particles with the
		/// first size entries of the array.
		/// </summary>
		public void SetParticles(Particle[] particles, int size)
		{
		}

		// Modules are views on their system: a copy writes through, as in the engine.
		public struct ShapeModule
		{
			private readonly ParticleSystem _ps;

			internal ShapeModule(ParticleSystem ps)
			{
				_ps = ps;
			}

			public ParticleSystemShapeType shapeType { get { return _ps._shapeType; } set { _ps._shapeType = value; } }
			public ParticleSystemMeshShapeType meshShapeType { get { return _ps._meshShapeType; } set { _ps._meshShapeType = value; } }
			public MeshRenderer meshRenderer { get { return _ps._meshRenderer; } set { _ps._meshRenderer = value; } }
			public SkinnedMeshRenderer skinnedMeshRenderer { get { return _ps._skinnedMeshRenderer; } set { _ps._skinnedMeshRenderer = value; } }
			public float normalOffset { get { return _ps._normalOffset; } set { _ps._normalOffset = value; } }
			public bool useMeshColors { get { return _ps._useMeshColors; } set { _ps._useMeshColors = value; } }
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem _ps;

			internal EmissionModule(ParticleSystem ps)
			{
				_ps = ps;
			}

			public bool enabled { get { return _ps._emissionEnabled; } set { _ps._emissionEnabled = value; } }
			public int burstCount { get { return _ps._bursts.Length; } }

			public int GetBursts(Burst[] bursts)
			{
				int n = System.Math.Min(bursts.Length, _ps._bursts.Length);
				System.Array.Copy(_ps._bursts, bursts, n);
				return n;
			}

			public void SetBursts(Burst[] bursts)
			{
				_ps._bursts = (Burst[])bursts.Clone();
			}
		}

		public struct ColorOverLifetimeModule
		{
			private readonly ParticleSystem _ps;

			internal ColorOverLifetimeModule(ParticleSystem ps)
			{
				_ps = ps;
			}

			public bool enabled { get { return _ps._colorOverLifetimeEnabled; } set { _ps._colorOverLifetimeEnabled = value; } }
			public MinMaxGradient color { get { return _ps._colorOverLifetime; } set { _ps._colorOverLifetime = value; } }
		}

		public struct TriggerModule
		{
			private readonly ParticleSystem _ps;

			internal TriggerModule(ParticleSystem ps)
			{
				_ps = ps;
			}

			public bool enabled { get { return _ps._triggerEnabled; } set { _ps._triggerEnabled = value; } }
			public ParticleSystemOverlapAction enter { get { return _ps._triggerEnter; } set { _ps._triggerEnter = value; } }
			public ParticleSystemOverlapAction exit { get { return _ps._triggerExit; } set { _ps._triggerExit = value; } }
			public ParticleSystemOverlapAction inside { get { return _ps._triggerInside; } set { _ps._triggerInside = value; } }
			public ParticleSystemOverlapAction outside { get { return _ps._triggerOutside; } set { _ps._triggerOutside = value; } }

			public void SetCollider(int index, Component collider)
			{
				while (_ps._triggerColliders.Count <= index)
				{
					_ps._triggerColliders.Add(null);
				}
				_ps._triggerColliders[index] = collider;
			}
		}

		public struct Burst
		{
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
