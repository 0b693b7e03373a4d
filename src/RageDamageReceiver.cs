using System;
using UnityEngine;

/// <summary>
/// A fighter's damage receiver with rage: rage fills from 0 to 100 with damage given and taken.
/// At 50 the combo breaker is ready, at 100 rage can be entered; in rage it drains to 0 over
/// rageOptions.rageLength seconds and then rage ends. Also keeps the electrocuted time.
/// </summary>
public abstract class RageDamageReceiver : DamageReceiver
{
	public const float MAX_RAGE = 100f;
	public const float COMBO_BREAKER_RAGE = 50f;

	protected Player _player;
	protected float _characterRage;
	private bool _inRage;
	private float _electrocutedTime;

	public event Action<RageDamageReceiver, float> OnRageChanged;
	public event Action<RageDamageReceiver, bool> OnToggleRage;

	public float Rage
	{
		get { return _characterRage; }
	}

	public bool InRage
	{
		get { return _inRage; }
	}

	public bool RageReady
	{
		get { return _characterRage >= MAX_RAGE; }
	}

	public bool ComboBreakerReady
	{
		get { return _characterRage >= COMBO_BREAKER_RAGE; }
	}

	public bool Electrocuted
	{
		get { return _electrocutedTime > 0; }
	}

	public virtual void Initialize(Player p)
	{
		_player = p;
		_characterDamage = 0;
		_characterRage = 0;
		_inRage = false;
		_electrocutedTime = 0;
	}

	public override void DoUpdate(bool isInputFrame, float deltaTime)
	{
		base.DoUpdate(isInputFrame, deltaTime);

		if (_electrocutedTime > 0)
		{
			_electrocutedTime = Mathf.Max(0f, _electrocutedTime - deltaTime);
		}

		if (_inRage)
		{
			float rageLength = GameplayController.GAMEPLAY_CONFIG.rageOptions.rageLength;
			SetRage(rageLength > 0 ? _characterRage - MAX_RAGE * deltaTime / rageLength : 0);
			if (_characterRage <= 0)
			{
				ExitRage();
			}
		}
	}

	/// <summary>
	/// Adds rage, up to full. Rage does not build while in rage.
	/// </summary>
	public void AddRage(float amount)
	{
		if (_inRage || amount <= 0)
		{
			return;
		}
		SetRage(_characterRage + amount);
	}

	/// <summary>
	/// Takes rage away, down to 0; in rage, an empty gauge ends rage unless exitRageWhenEmpty is off
	/// (then the drain in DoUpdate ends it).
	/// </summary>
	public void RemoveRage(float amount, bool exitRageWhenEmpty = true)
	{
		if (amount <= 0)
		{
			return;
		}
		SetRage(_characterRage - amount);
		if (_inRage && exitRageWhenEmpty && _characterRage <= 0)
		{
			ExitRage();
		}
	}

	/// <summary>
	/// Enters rage when the gauge is full and not already in rage.
	/// </summary>
	public virtual bool TryToEnterRage()
	{
		if (_inRage || !RageReady)
		{
			return false;
		}

		_inRage = true;
		OnToggleRage.InvokeSafe(this, true);
		return true;
	}

	public virtual void ExitRage()
	{
		if (!_inRage)
		{
			return;
		}

		_inRage = false;
		SetRage(0);
		OnToggleRage.InvokeSafe(this, false);
	}

	/// <summary>
	/// Electrocutes for at least the given seconds and returns how long it lasts from now.
	/// </summary>
	public float GetElectrocuted(float length, BrawlerCharacterController electrocuter)
	{
		_electrocutedTime = Mathf.Max(_electrocutedTime, length);
		return _electrocutedTime;
	}

	/// <summary>
	/// Falling out ends rage and electrocution.
	/// </summary>
	public override void Fallout(bool showFalloutEffect = true)
	{
		ExitRage();
		_electrocutedTime = 0;
		base.Fallout(showFalloutEffect);
	}

	void SetRage(float rage)
	{
		rage = Mathf.Clamp(rage, 0f, MAX_RAGE);
		if (rage != _characterRage)
		{
			_characterRage = rage;
			OnRageChanged.InvokeSafe(this, _characterRage);
		}
	}
}
