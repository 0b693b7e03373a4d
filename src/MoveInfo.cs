/*
 * ScriptableObject asset that defines one move. It holds frame data, physics and input flags,
 * blending rules, effects, hits, projectiles, armor, execution conditions and typed custom
 * parameters. GetExecutionString combines the first input's buttons with executionConditions into
 * readable text. The GetCustomParameterAs getters read customMoveParameters by index, log through
 * ShowCustomParamErr, and return a default when the index is out of reach.
 */
using System;
using System.Linq;
using UnityEngine.Audio;

using Newtonsoft.Json.Bson;
using Newtonsoft.Json;

using UnityEngine;

[Serializable]
public class MoveInfo : ScriptableObject
{
    /// <summary>
    /// Other has no entry in BrawlerAttackName, so BrawlerAttackName.Get returns "Other" for a move
    /// left at this default.
    /// </summary>
    public BrawlerAttackType brawlerAttackType = BrawlerAttackType.Other;
    public SecretMoveType secretMoveType = SecretMoveType.None;
    
    public int fps = 60;
    public AnimationWrapMode wrapMode = AnimationWrapMode.Once;
    public float animationSpeed = 1;

    public int totalFrames = 15;
    public int customFAF = 10000;
    public int startUpFrames = 5;
    public int activeFrames = 5;
    public int recoveryFrames = 5;
    public int rageCost = 10;

    public string inputStringForEditor = "J→←↑↓A";

    public bool ignoreGravity;
    public AnimationCurve ignoreGravityCurve;
    public AnimationCurve ignoreInputCurve;
    public bool ignoreGravityOnAllAnimationFrames = true;
    public bool ignoreInputOnAllAnimationFrames = true;
    public bool ignoreFriction;
    public bool ignoreExternalForces = false;
    public bool lockedinput = true;
    public bool cancelMoveWhenLanding;
    public bool allowRootMotionAtPlatformEdge = false;
    public bool allowFallOffPlatform = false;
    public bool specialAttack = false;
    public bool comboBreaker = false;
    public bool specialAttackCostsRage = false;
    public bool speedRescaled = false;
    public bool reactionMove = false;
    public bool recoveryMove = false;
    public float rootMotionxMultiplier = 1;
    public float rootMotionyMultiplier = 1;
    /// <summary>
    /// Created by the field initializers, so blending rules are present on newly created assets.
    /// </summary>
    public BlendingRules blendInRules = new BlendingRules();
    public BlendingRules blendOutRules = new BlendingRules();
    public MoveAnimationType animationType;

    public int startChargeFrame = -1;
    public int endChargeFrame = -1;

    public AnimationClip animationClip;
    public MoveBlendAnimation[] blendAnimations;
    public int animationHash;

    public bool onlyAttackFAF = false;
    public bool applyRootMotion = false;
    public bool chargeMove = false;
    public bool autoOrientate;

    /// <summary>
    /// These input fields mirror those of MoveInput. GetExecutionString reads inputs[0] rather than
    /// these.
    /// </summary>
    public InputButton[] buttonExecution = new InputButton[0];
    public bool onReleaseExecution;
    public bool onButtonDownExecution;
    public bool onPressExecution = true;

    public bool useBidirectionalAxes;

    public bool smashInput;
    public bool dashInput;

    public int pressFrameOffset;

    public MoveInput[] inputs = new MoveInput[0];

    public MoveInfo[] previousMoves = new MoveInfo[0];
    public FrameLink[] frameLinks = new FrameLink[0];
    public MoveParticleEffect[] particleEffects = new MoveParticleEffect[0];
    public AppliedForce[] appliedForces = new AppliedForce[0];
    public BodyPartVisibilityChange[] bodyPartVisibilityChanges = new BodyPartVisibilityChange[0];

    public AudioMixerGroup soundOutput;

    public OpponentOverride[] opponentOverride = new OpponentOverride[0];
    public SoundEffect[] soundEffects = new SoundEffect[0];
    public CameraMovement[] cameraMovements = new CameraMovement[0];
    public Hit[] hits = new Hit[0];
    public InvincibleBodyParts[] invincibleBodyParts = new InvincibleBodyParts[0];
    public DisableGear[] disableGears = new DisableGear[0];

    public Projectile[] projectiles = new Projectile[0];

    public ArmorOptions armorOptions;

    public PossibleMoveStates executionConditions;

    public MoveClassification moveClassification;

    public MoveSectionClonedSettingsFromOtherMoves moveSectionClonedSettingsFromOtherMoves;

    public string characterInfoPath;
    public string customMoveType;
    /// <summary>
    /// May be null or shorter than the expected index; each custom parameter getter checks for
    /// both.
    /// </summary>
    public CustomMoveParameterValue[] customMoveParameters;

    public string moveName;
    public string analyticsId;
    public string description;

    /// <summary>
    /// Copies this asset with Object.Instantiate and returns the copy. The copy is built from this
    /// object alone.
    /// </summary>
    public MoveInfo Instantiate(BrawlerCharacter character)
    {
        MoveInfo newMoveInfo = Instantiate(this);
        return newMoveInfo;
    }

    public override string ToString()
    {
        return moveName;
    }

    /// <summary>
    /// Buttons not listed map to an empty string, so they add nothing to execution strings.
    /// </summary>
    public string GetInputButtonString(InputButton btn)
    {
        switch (btn)
        {
            case InputButton.Back:
                return "←";
            case InputButton.Forward:
                return "→";
            case InputButton.Down:
                return "↓";
            case InputButton.Up:
                return "↑";
            case InputButton.ButtonA:
                return "A";
            case InputButton.ButtonB:
                return "B";
            case InputButton.Pause:
                return "+";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Requires executionConditions to be non-null. With no inputs, only the condition text
    /// remains. Example: inputs[0] is [Forward, ButtonA], grounded, with sprinting No. The result
    /// is "→A when grounded and not sprinting".
    /// </summary>
    public string GetExecutionString()
    {
        string result = string.Empty;
        if (inputs.Length > 0)
        {
            foreach (InputButton input in inputs[0].buttonExecution)
            {
                result += GetInputButtonString(input);
            }
        }
        result += " when" + (executionConditions.inAir ? " in air" : " grounded");
        // Sprinting is described only for grounded moves, and only when it is not DontCare.
        if (!executionConditions.inAir && executionConditions.sprinting != ThreeStateBool.DontCare)
        {
            result += " and" + (executionConditions.sprinting == ThreeStateBool.No ? " not" : string.Empty) + " sprinting";
        }
        return result;
    }

    /// <summary>
    /// Logs the missing index together with the move name. Every custom parameter getter calls this
    /// before returning its default.
    /// </summary>
    private void ShowCustomParamErr(int paramIdx)
    {
        Debug.LogError("Custom parameter " + paramIdx + " is missing from move " + moveName +
            ". Open move editor -> General so custom parameters will generate!");
    }

    /// <summary>
    /// Falls back to 0 when the array is null or paramIdx is at or past its end.
    /// </summary>
    public int GetCustomParameterAsInt(int paramIdx)
    {
        if (customMoveParameters != null && paramIdx < customMoveParameters.Length)
            return customMoveParameters[paramIdx].intValue;
        else
        {
            ShowCustomParamErr(paramIdx);
            return 0;
        }
    }

    /// <summary>
    /// Same check as the int getter; the fallback is 0f.
    /// </summary>
    public float GetCustomParameterAsFloat(int paramIdx)
    {
        if (customMoveParameters != null && paramIdx < customMoveParameters.Length)
            return customMoveParameters[paramIdx].floatValue;
        else
        {
            ShowCustomParamErr(paramIdx);
            return 0f;
        }
    }

    /// <summary>
    /// Falls back to BodyPart.none.
    /// </summary>
    public BodyPart GetCustomParameterAsBodyPart(int paramIdx)
    {
        if (customMoveParameters != null && paramIdx < customMoveParameters.Length)
            return customMoveParameters[paramIdx].bodyPartValue;
        else
        {
            ShowCustomParamErr(paramIdx);
            return BodyPart.none;
        }
    }

    /// <summary>
    /// Falls back to false, so a missing flag reads as off.
    /// </summary>
    public bool GetCustomParameterAsBool(int paramIdx)
    {
        if (customMoveParameters != null && paramIdx < customMoveParameters.Length)
            return customMoveParameters[paramIdx].boolValue;
        else
        {
            ShowCustomParamErr(paramIdx);
            return false;
        }
    }


    /// <summary>
    /// Falls back to null, so callers must handle a null string.
    /// </summary>
    public string GetCustomParameterAsString(int paramIdx)
    {
        if (customMoveParameters != null && paramIdx < customMoveParameters.Length)
            return customMoveParameters[paramIdx].stringValue;
        else
        {
            ShowCustomParamErr(paramIdx);
            return null;
        }
    }

    /// <summary>
    /// Falls back to null when the parameter is missing.
    /// </summary>
    public UnityEngine.Object GetCustomParameterAsObject(int paramIdx)
    {
        if (customMoveParameters != null && paramIdx < customMoveParameters.Length)
            return customMoveParameters[paramIdx].objectValue;
        else
        {
            ShowCustomParamErr(paramIdx);
            return null;
        }
    }

    /// <summary>
    /// Falls back to null when the parameter is missing.
    /// </summary>
    public SoundEffect GetCustomParameterAsSoundEffect(int paramIdx)
    {
        if (customMoveParameters != null && paramIdx < customMoveParameters.Length)
            return customMoveParameters[paramIdx].soundEffect;
        else
        {
            ShowCustomParamErr(paramIdx);
            return null;
        }
    }
}
