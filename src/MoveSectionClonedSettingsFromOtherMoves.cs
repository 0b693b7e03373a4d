/*
 * Keeps, for each of twelve blocks of a move's properties, a reference to another MoveInfo whose
 * settings that block is cloned from. The MovePropertyBlock enum is the key:
 * SetMoveInfoCloneReference stores a reference in the field matching the block, and
 * MoveInfoWithClonedSettings reads it back through a parallel switch. The class is serializable,
 * so the twelve references are saved with whatever object holds it.
 */
using UnityEngine;

[System.Serializable]
public class MoveSectionClonedSettingsFromOtherMoves
{
    /// <summary>
    /// Each value maps to exactly one clonedMove field below; a new value needs a case in both
    /// switches, or setting it does nothing and reading it returns null.
    /// </summary>
    public enum MovePropertyBlock
    {
        General,
        Animation,
        Forces,
        Hits,
        Input,
        ChainMoves,
        OpponentOverride,
        ParticleEffects,
        SoundEffects,
        TextAlerts,
        InvincibleFrames,
        Projectiles
    }

    /// <summary>
    /// Null means the block has no source move; these fields are public, so they can be assigned
    /// directly as well as through SetMoveInfoCloneReference.
    /// </summary>
    public MoveInfo clonedMoveGeneral;
    public MoveInfo clonedMoveAnimation;
    public MoveInfo clonedMoveForces;
    public MoveInfo clonedMoveHits;
    public MoveInfo clonedMoveInput;
    public MoveInfo clonedMoveChainMoves;
    public MoveInfo clonedMoveOpponentOverride;
    public MoveInfo clonedMoveParticleEffects;
    public MoveInfo clonedMoveSoundEffects;
    public MoveInfo clonedMoveTextAlerts;
    public MoveInfo clonedMoveInvincibleFrames;
    public MoveInfo clonedMoveProjectiles;

    public MoveSectionClonedSettingsFromOtherMoves()
    {

    }

    public bool CheckConsistency(MovePropertyBlock movePropertyBlockToCheck)
    {
        if (!Application.isPlaying)
            return true;

        return true;
    }

    public void ApplyAllLinkedMoveInfoSettings()
    {
    }

    /// <summary>
    /// Overwrites only the field chosen by movePropertyBlock; passing null clears that link, and a
    /// value outside the twelve cases, such as an int cast to the enum, changes nothing.
    /// </summary>
    public void SetMoveInfoCloneReference(MovePropertyBlock movePropertyBlock, MoveInfo moveInfoTarget)
    {
        switch (movePropertyBlock)
        {
            case MovePropertyBlock.General:
                clonedMoveGeneral = moveInfoTarget;
                break;
            case MovePropertyBlock.Animation:
                clonedMoveAnimation = moveInfoTarget;
                break;
            case MovePropertyBlock.Forces:
                clonedMoveForces = moveInfoTarget;
                break;
            case MovePropertyBlock.Hits:
                clonedMoveHits = moveInfoTarget;
                break;
            case MovePropertyBlock.Input:
                clonedMoveInput = moveInfoTarget;
                break;
            case MovePropertyBlock.ChainMoves:
                clonedMoveChainMoves = moveInfoTarget;
                break;
            case MovePropertyBlock.OpponentOverride:
                clonedMoveOpponentOverride = moveInfoTarget;
                break;
            case MovePropertyBlock.ParticleEffects:
                clonedMoveParticleEffects = moveInfoTarget;
                break;
            case MovePropertyBlock.SoundEffects:
                clonedMoveSoundEffects = moveInfoTarget;
                break;
            case MovePropertyBlock.TextAlerts:
                clonedMoveTextAlerts = moveInfoTarget;
                break;
            case MovePropertyBlock.InvincibleFrames:
                clonedMoveInvincibleFrames = moveInfoTarget;
                break;
            case MovePropertyBlock.Projectiles:
                clonedMoveProjectiles = moveInfoTarget;
                break;
        }
    }

    /// <summary>
    /// Mirror of SetMoveInfoCloneReference: after Forces is set to some move, asking for Forces
    /// returns that same reference, while every other block keeps its own.
    /// </summary>
    public MoveInfo MoveInfoWithClonedSettings(MovePropertyBlock movePropertyBlock)
    {
        switch (movePropertyBlock)
        {
            case MovePropertyBlock.General:
                return clonedMoveGeneral;
            case MovePropertyBlock.Animation:
                return clonedMoveAnimation;
            case MovePropertyBlock.Forces:
                return clonedMoveForces;
            case MovePropertyBlock.Hits:
                return clonedMoveHits;
            case MovePropertyBlock.Input:
                return clonedMoveInput;
            case MovePropertyBlock.ChainMoves:
                return clonedMoveChainMoves;
            case MovePropertyBlock.OpponentOverride:
                return clonedMoveOpponentOverride;
            case MovePropertyBlock.ParticleEffects:
                return clonedMoveParticleEffects;
            case MovePropertyBlock.SoundEffects:
                return clonedMoveSoundEffects;
            case MovePropertyBlock.TextAlerts:
                return clonedMoveTextAlerts;
            case MovePropertyBlock.InvincibleFrames:
                return clonedMoveInvincibleFrames;
            case MovePropertyBlock.Projectiles:
                return clonedMoveProjectiles;
        }

        // Reached only for a value with no case above, so a null result can mean either no link
        // set or an unknown block.
        return null;
    }
}
