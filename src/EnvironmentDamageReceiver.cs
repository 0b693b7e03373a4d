using System;
using UnityEngine;

/// <summary>
/// A breakable piece of the scenery (crates, pinatas, ice blocks): it has health instead of a damage
/// percent, is hit through its hitboxes, and leaves the gameplay's list of receivers when its health
/// runs out. Subclasses react to OnHealthChanged.
/// </summary>
public class EnvironmentDamageReceiver : MonoBehaviour
{
	/// <summary>
	/// Colliders of the piece (ground checks, navigation, ledges).
	/// </summary>
	public Collider[] hitBoxColliders = new Collider[0];
	/// <summary>
	/// The boxes that attacks test against.
	/// </summary>
	public HitBox[] hitboxes = new HitBox[0];
	/// <summary>
	/// Full health.
	/// </summary>
	public float health = 10;
	/// <summary>
	/// Initialized with the stage; otherwise something else calls Initialize later.
	/// </summary>
	public bool initializeOnStart = true;

	private float _currentHealth;
	private bool _initialized;

	/// <summary>
	/// Raised with the health left after each hit.
	/// </summary>
	public event Action<EnvironmentDamageReceiver, float> OnHealthChanged;
	public event Action<EnvironmentDamageReceiver> OnInitialized;

	/// <summary>
	/// The fighter that made this piece, if any; its own attacks don't hit it.
	/// </summary>
	public BrawlerCharacter Owner { get; private set; }

	public virtual void PreInitialize()
	{
	}

	public virtual void Initialize(BrawlerCharacter owner)
	{
		Owner = owner;
		_currentHealth = health;
		if (!_initialized)
		{
			_initialized = true;
			GameplayController.Instance.RegisterEnvDamageReceiver(this);
		}
		OnInitialized.InvokeSafe(this);
	}

	/// <summary>
	/// Takes the piece out of play with full health, until it is initialized again.
	/// </summary>
	public virtual void Reset()
	{
		Unregister();
		_currentHealth = health;
		Owner = null;
	}

	public bool IsAlive()
	{
		return _initialized && _currentHealth > 0;
	}

	public virtual void GetHit(Hit hit, MoveCollisionInfo collisionInfo, BrawlerCharacter owner)
	{
		if (!IsAlive())
		{
			return;
		}

		_currentHealth = Mathf.Max(0f, _currentHealth - hit.baseDamage);
		if (_currentHealth <= 0)
		{
			Unregister();
		}
		OnHealthChanged.InvokeSafe(this, _currentHealth);
	}

	void Unregister()
	{
		if (_initialized)
		{
			_initialized = false;
			if (GameplayController.Instance != null)
			{
				GameplayController.Instance.RemoveEnvDamageReceiver(this);
			}
		}
	}
}
