/*
 * Tracks one hit-freeze on a character as a frame counter, advanced by one on each IncerementFrame
 * call. The first delayToFreeze frames are a lead-in, and the next framesToFreeze frames are the
 * freeze itself. The per-character queries return null for any other character, so callers can
 * tell "not this record" apart from "not frozen". DoActionOnFinish resets the mesh offset, applies
 * the stored knockback unless forced, and then invokes the end callback.
 */
using System;
using UnityEngine;

public class FrameFreezeData
{
	private BrawlerCharacter _character;
	private ProjectileController _freezedByProjectile;
	private BrawlerCharacter _freezedByCharacter;

	private Vector2 _forceToApply;
	private int _framesToFreeze;
	private int _delayToFreeze;
    private int _currentFrameCount;
	private Action<FrameFreezeData, bool> _onFreezeEnd;
	private bool _canBeHit;

	private const int freezeEndDealy = 2;

    public FrameFreezeData (BrawlerCharacter character,
							BrawlerCharacter freezedByCharacter,
							ProjectileController freezedByProjectile,
							Vector2 forceToApply, int framesToFreeze,
							int delayToFreeze,
							bool canBeHit = false, 
							Action<FrameFreezeData, bool> onFreezeEnd = null)
	{
		// Only logs; the object is still built. With no character, every per-character query
		// returns null or false.
		if (!character) {
			Debug.LogError("character must be defined in order to freeze!");
		}
		_character = character;

		_freezedByCharacter = freezedByCharacter;
		_freezedByProjectile = freezedByProjectile;
		_forceToApply = forceToApply;
		_currentFrameCount = 0;
		_delayToFreeze = delayToFreeze;
		_framesToFreeze = framesToFreeze;
		_canBeHit = canBeHit;
		_onFreezeEnd = onFreezeEnd;
    }

	public BrawlerCharacter Character {
		get {
			return _character;
		}
	}

	public bool CanBeHit {
		get {
			return _canBeHit;
		}
	}

	public Vector2 ForceToApply {
		get {
			return _forceToApply;
		}

		set {
			_forceToApply = value;
		}
	}

	public bool IsVictim {
		get {
			// True when either a character or a projectile caused the freeze.
			return _freezedByCharacter || _freezedByProjectile;
		}
	}
	/// <summary>
	/// Example with delay 2 and frames 5: withDelay true is frozen at counts 0–6, withDelay false
	/// only at counts 2–6, and neither from 7 on.
	/// </summary>
	public bool? IsFrozen(BrawlerCharacter character, bool withDelay) {
		if (character && _character == character) {
			if (withDelay) {
				if (_currentFrameCount < (_framesToFreeze + _delayToFreeze)) {
					return true;
				}
			} else {
				if (_currentFrameCount >= _delayToFreeze && _currentFrameCount < (_framesToFreeze + _delayToFreeze)) {
					return true;
				}
			}
			return false;
		}
		return null;
	}

	public bool? InFreezeDelay(BrawlerCharacter character) {
		if (character && _character == character) {
			if (_currentFrameCount <= _delayToFreeze) {
				return true;
			}
			return false;
		}
		return null;
	}

	public int? FreezedFramesCount(BrawlerCharacter character) {
		if (character && _character == character) {
			if (_currentFrameCount >= _delayToFreeze && _currentFrameCount < (_framesToFreeze + _delayToFreeze)) {
				// Zero-based index inside the freeze window, so count 4 with delay 2 gives 2.
				// Outside the window it returns -1.
				return _currentFrameCount - _delayToFreeze;
			}
			return -1;
		}
		return null;
	}

	public int? TotalFreezeFramesCount(BrawlerCharacter character) {
		if (character && _character == character) {
			return _framesToFreeze;
		}
		return null;
	}

	public bool HasFreezeData(BrawlerCharacter character) {
		if (character && _character == character) {
			// Still true at count equal to frames plus delay, such as 7 in the example above,
			// while IsDone is already true.
			return ((_framesToFreeze + _delayToFreeze) >= _currentFrameCount) && 
					(_currentFrameCount >= 0);
		}
		return false;
	}

	public bool IsDone() {
		return _currentFrameCount >= (_framesToFreeze + _delayToFreeze);
	}

	public void IncerementFrame() {
		++_currentFrameCount;
	}

	public void DoActionOnFinish(bool forced = false) {
		if (_character) {
			_character.ResetCharacterMeshOffset ();
			// A forced finish skips the force and the knockback effects. The mesh offset is still
			// reset, and the callback receives the flag.
			if (!forced && _forceToApply != Vector2.zero) {
				_character.AddHitForce (_forceToApply);
				_character.PlayKnockbackEffectsDelayed (GameplayController.GAMEPLAY_CONFIG.hitOptions.knockbackEffectsDelay, _forceToApply);
			}
		}
		EventHandlerExtensions.InvokeSafe (_onFreezeEnd, this, forced);
	}
}
