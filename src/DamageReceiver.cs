using System;
using UnityEngine;

/// <summary>
/// Something that takes damage as a percent and can fall out of the stage: it keeps the damage and
/// raises the events the game modes and the HUD listen to. UseDebugDamage pins the damage that
/// counts to DebugDamage (practice and debug settings) while hits still raise OnDamageChanged.
/// </summary>
public abstract class DamageReceiver : MonoBehaviour
{
	protected float _characterDamage;
	private int _debugDamage;
	private bool _useDebugDamage;

	/// <summary>
	/// Raised with the damage that counts, after every hit or change.
	/// </summary>
	public event Action<DamageReceiver, int> OnDamageChanged;
	public event Action<DamageReceiver> OnCharacterPreFallout;
	public event Action<DamageReceiver> OnCharacterFallout;

	public int Damage
	{
		get { return _useDebugDamage ? _debugDamage : Mathf.RoundToInt(_characterDamage); }
		set
		{
			_characterDamage = value;
			RaiseDamageChanged();
		}
	}

	public int DebugDamage
	{
		get { return _debugDamage; }
		set
		{
			_debugDamage = value;
			if (_useDebugDamage)
			{
				RaiseDamageChanged();
			}
		}
	}

	public bool UseDebugDamage
	{
		get { return _useDebugDamage; }
		set
		{
			if (_useDebugDamage != value)
			{
				_useDebugDamage = value;
				RaiseDamageChanged();
			}
		}
	}

	public virtual void DoUpdate(bool isInputFrame, float deltaTime)
	{
	}

	public virtual void ApplyDamage(float damage)
	{
		_characterDamage = Mathf.Max(0f, _characterDamage + damage);
		RaiseDamageChanged();
	}

	public virtual void ResetDamagePercent()
	{
		_characterDamage = 0;
		RaiseDamageChanged();
	}

	/// <summary>
	/// Tells the listeners that a fall out is about to happen, before any of its effects.
	/// </summary>
	public void PreFallout()
	{
		OnCharacterPreFallout.InvokeSafe(this);
	}

	public virtual void Fallout(bool showFalloutEffect = true)
	{
		OnCharacterFallout.InvokeSafe(this);
	}

	protected void RaiseDamageChanged()
	{
		OnDamageChanged.InvokeSafe(this, Damage);
	}
}
