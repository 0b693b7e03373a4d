/*
 * Ice projectile that freezes the character it hits for a time scaled by its charge.
 * ProjectileImpactBeforeHit runs first and records whether the victim was already a frame-freeze
 * victim. ProjectileImpact then lets the base class resolve the hit. If a character was hit, is
 * not in rage and was not frozen before, it registers a FrameFreezeData with OnFreezeEnd as its
 * callback and starts the visual freeze. OnFreezeEnd clears the frozen look, buffered jumps and
 * stored moves when that freeze data ends.
 */
using UnityEngine;

public class IceFreezeProjectile : ProjectileController
{
    /// <summary>
    /// Written by ProjectileImpactBeforeHit and read by ProjectileImpact, so the two calls must
    /// come in that order for each impact. It is reset to false on every before-hit call.
    /// </summary>
    bool _characterWasFreezedBeforeImpact;

    public float freezeSecondsMax = 2;
    public float freezeSecondsMin = 1;
    public float freezeFadeSeconds = 0.2f;

    public override void ProjectileImpactBeforeHit(object impactWith, bool freezed)
    {
        _characterWasFreezedBeforeImpact = false;
        if (freezed)
        {
            BrawlerCharacterController vic = impactWith as BrawlerCharacterController;
            FrameFreezeData freezeData = GameplayController.Instance.GetFreezeData(vic.Character);
            if(freezeData != null && freezeData.IsVictim)
            {
                _characterWasFreezedBeforeImpact = true;
            }
        }
        base.ProjectileImpactBeforeHit(impactWith, freezed);
    }

    public override bool ProjectileImpact(object impactWith, MoveCollisionInfo collisionInfo, bool destroyedByCharacterHit = false)
    {
        bool characterHit = base.ProjectileImpact(impactWith, collisionInfo, destroyedByCharacterHit);


        // Charge 0 gives freezeSecondsMin and full charge gives freezeSecondsMax. With the
        // defaults 1 and 2, a 50% charge gives 1.5 seconds.
        float freezeSeconds = Mathf.Lerp(freezeSecondsMin, freezeSecondsMax, _chargePercent);

        if (characterHit)
        {
            BrawlerCharacterController vic = impactWith as BrawlerCharacterController;
            if (vic && !vic.InRage && !_characterWasFreezedBeforeImpact)
            {
                GameplayController.Instance.AddFreezeData(new FrameFreezeData(vic.Character, null, this,
                                                                            Vector2.zero, MecanimHelper.GetFrame(freezeSeconds, EntryPoint.PRELOADED_CONFIG.fps, 1), 0, true, OnFreezeEnd));
                vic.Character.CurrentMove.AutoKillSounds();
                // The first freezeFadeSeconds of the total are the fade-in and the rest is the
                // hold. With defaults, 1.5 seconds splits into 0.2 plus 1.3.
                vic.Character.FreezeCharacter(freezeFadeSeconds, freezeSeconds - freezeFadeSeconds);
            }
        }

        return characterHit;
    }

    private void OnFreezeEnd(FrameFreezeData freezeData, bool forced)
    {
        BrawlerCharacterController victim = freezeData.Character.Controller;
        victim.Character.CharacterMaterialFX.ToggleFrozen(false, 0, forced);
        victim.ClearJumpCache();
        victim.Character.ClearStoredMoves();
        // Kill current move only if is not a combo breaker move, with this combo breakers like special fallen can be done before recovering control
        if (victim.Character.CurrentMove.Move && !victim.Character.CurrentMove.Move.comboBreaker)
        {
            victim.Character.KillCurrentMove();
        }
    }
}
