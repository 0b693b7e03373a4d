/*
 * Holds per-hit combat bookkeeping. LastHitData records a hit with its time, knockback and damage.
 * KnockBackEffectsHolder keeps up to two knockback particle activators and one sound activator,
 * and stops an active previous effect before a new one replaces it. StoredMove records a buffered
 * move with its input buffer, time, start-up frame and link conditions, and its constructors set
 * how it is linked.
 */
using UnityEngine;

public class LastHitData
{
    public Hit hit;
    public float atTime;
    public Vector3 knockback;
    public float knockbackMagnitude;
    public float damage;
    public bool lastHitWasProjectile;
}

/// <summary>
/// Because this is a struct, calls on a copy change only that copy, so callers must work on the
/// stored instance.
/// </summary>
public struct KnockBackEffectsHolder
{
    
    private FxActivator _basicKnockBackParticles;
    private FxActivator _launcherKnockBackParticles;
    private SoundFxActivator _soundFx;

    public int delay;
    public Vector2 lastForce;
    
    public bool LauncherParticlesActive()
    {
        return _launcherKnockBackParticles != null && _launcherKnockBackParticles.gameObject.activeSelf;
    }

    public bool KnockBackParticlesActive()
    {
        // && binds tighter than ||, so this is true when either activator is set and its
        // GameObject is active.
        return _launcherKnockBackParticles != null && _launcherKnockBackParticles.gameObject.activeSelf || 
               _basicKnockBackParticles != null && _basicKnockBackParticles.gameObject.activeSelf;
    }

    public void AddBaseKnockBackParticles(FxActivator fxA)
    {
        SetKnockbackParticles(ref _basicKnockBackParticles, fxA);
    }

    public void AddLauncherKnockBackParticles(FxActivator fxA)
    {
        SetKnockbackParticles(ref _launcherKnockBackParticles, fxA);
    }

    public void AddSoundFx(SoundFxActivator soundFx)
    {
        // The old sound is deactivated if it is still active, but its reference is simply
        // overwritten by the next line.
        ClearSound();
        _soundFx = soundFx;
    }

    /// <summary>
    /// Taking the field by ref lets the shared stop logic clear and replace the caller's own field;
    /// for example, adding a new launcher activator while the old one is active stops the old one's
    /// emission first.
    /// </summary>
    private void SetKnockbackParticles(ref FxActivator fxA, FxActivator newFxA)
    {
        //stop the previous fxActivator if it exists
        StopEmission(ref fxA);
        
        fxA = newFxA;
    }

    public void StopKnockBackParticles()
    {
        StopEmission(ref _basicKnockBackParticles);
        StopEmission(ref _launcherKnockBackParticles);
    }

    public void StopKnockbackLauncherParticles()
    {
        StopEmission(ref _launcherKnockBackParticles);
    }

    private void StopEmission(ref FxActivator fxActivator)
    {
        if (fxActivator != null && fxActivator.gameObject.activeSelf)
        {
            fxActivator.StopEmission(true, false);
        }
        // The reference is dropped even when the object was inactive and not stopped, so the
        // Active checks report false afterwards.
        fxActivator = null;
    }

    private void ClearSound()
    {
        // Unity's implicit bool conversion is false both for null and for a destroyed object.
        if (_soundFx && _soundFx.gameObject.activeSelf)
        {
            _soundFx.Deactivate();
        }
    }
}


public class StoredMove
{

    public enum StoredMoveType
    {
        NoFrameLink,
        FrameLink,
        FrameLinkAutoExecution,
    }


    /// <summary>
    /// Leaves every field at its default value.
    /// </summary>
    public StoredMove()
    {
    }

    /// <summary>
    /// Makes an unlinked move: start-up frame 0 and LinkType.NoConditions.
    /// </summary>
    public StoredMove(MoveInfo pMove, int pInputBuffer, float pTime, bool flip, bool chain, int triggeredInput = 0)
    {
        move = pMove;
        inputBuffer = pInputBuffer;
        time = pTime;
        startUpFrame = 0;
        linktype = LinkType.NoConditions;
        storedMoveType = StoredMoveType.NoFrameLink;
        horizontalDirectionSign = 0;
        verticalDirectionSign = 0;
        needsFlipping = flip;
        exlusiveChainMove = chain;
        triggeredInputIndex = triggeredInput;
    }

    public StoredMove(MoveInfo pMove, int pInputBuffer, float pTime, int sFrame, LinkType lTypes,
        bool autoExecution, bool flip, bool chain, int triggeredInput = 0)
    {
        move = pMove;
        inputBuffer = pInputBuffer;
        time = pTime;
        startUpFrame = sFrame;
        linktype = lTypes;
        // The flag picks the frame-link kind; passing false gives FrameLink.
        if (autoExecution)
        {
            storedMoveType = StoredMoveType.FrameLinkAutoExecution;
        }
        else
        {
            storedMoveType = StoredMoveType.FrameLink;
        }
        horizontalDirectionSign = 0;
        verticalDirectionSign = 0;
        needsFlipping = flip;
        exlusiveChainMove = chain;
        triggeredInputIndex = triggeredInput;
    }
    
    public StoredMove(MoveInfo pMove, int pInputBuffer, float pTime, int sFrame, LinkType lTypes,
        StoredMoveType sMoveType, bool flip, bool chain, int triggeredInput = 0)
    {
        move = pMove;
        inputBuffer = pInputBuffer;
        time = pTime;
        startUpFrame = sFrame;
        linktype = lTypes;
        storedMoveType = sMoveType;
        // All three constructors start the direction signs at 0.
        horizontalDirectionSign = 0;
        verticalDirectionSign = 0;
        needsFlipping = flip;
        exlusiveChainMove = chain;
        triggeredInputIndex = triggeredInput;
    }
    
    

    public MoveInfo move;
    public int inputBuffer;
    public float time;
    public int startUpFrame;
    public LinkType linktype;
    public StoredMoveType storedMoveType;
    public float horizontalDirectionSign;
    public float verticalDirectionSign;
    public bool needsFlipping;
    public bool exlusiveChainMove;
    public int triggeredInputIndex;

}
