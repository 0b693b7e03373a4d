using System;
using UnityEngine;

/// <summary>
/// These Serializable option classes hold inspector-edited tuning; the initializers apply only to
/// newly created instances.
/// </summary>
[System.Serializable]
public class ComboOptions
{
    public int maxCombo = 99;

    public bool fixJuggleWeight = true;
    public float juggleWeight = 200;
}

[System.Serializable]
public class BounceOptions
{
    public ParticleInfo bounceParticles;
    public ParticleInfo bounceParticlesHeavy;
    public float bounceForceMultiplier = 0.85f;
    public float minimumBounceForce;
    public bool bounceHitBoxes;

    public SoundEffect soundGroundBounceS;
    public SoundEffect soundGroundBounceM;
    public SoundEffect soundGroundBounceL;

    public SoundEffect soundGroundBounceFallS;
    public SoundEffect soundGroundBounceFallM;
    public SoundEffect soundGroundBounceFallL;

    public bool shakeCamOnBounce = true;

    /// <summary>
    /// The Range attribute limits only the inspector slider; code can still assign values outside 0
    /// to 10.
    /// </summary>
    [Range(0, 10)]
    public int shakeVibration = 2;
    public float mintShakeStrenght = 1.0f, maxShakeStrenght = 10.0f;

    /// <summary>
    /// Squaring lets callers compare against squared magnitudes without a square root, for example
    /// 3 gives 9. The sign is lost, so -3 also gives 9.
    /// </summary>
    public float MinimumBounceForceSqr
    {
        get
        {
            return this.minimumBounceForce * this.minimumBounceForce;
        }
    }

}

[System.Serializable]
public class AudioOptions
{

    public AudioSource menuFXAudioSourcePrefab;
    public SoundFxActivator characterAudioSourcePrefab;
    public SoundFxActivator falloutAudioSourcePrefab;

}

[System.Serializable]
public class CameraOptions
{
    public float horizontalOffset = 0;
    public bool biDirectionalHOffset = false;
    public float verticalOffset = 0;
    public bool biDirectionalVOffset = false;

    public float fov = 30;

    public float horizontalSmoothness = 1;
    public float verticalSmoothness = 1;

    public float horizontalThreshold = 1;
    public float verticalThreshold = 1;

    public bool enableZoom = true;

    public float minZoom = 20;
    public float minZoomEndGame = 10;
    public float maxZoom = 35;

    public float zoomInSmoothness = 1.0f;
    public float zoomOutSmoothness = 5.0f;

}

[System.Serializable]
public class RageOptions
{
    public bool specialMovesUseRage = true;

    public float damageTakenMultiplier = 1.0f;
    public float damageGiveMultiplier = 1.0f;

    public float staleMoveRageIntakeMultiplier = 1.0f;

    public float comboMultiplier = 1.0f;

    public float inRageInflictedKnockbackMultiplier = 1.5f;
    public float inRageTakenKnockbackMultiplier = 0.7f;


    public float rageLength = 10.0f;
}

[System.Serializable]
public class RumbleOptions
{
    public float falloutRumbleFoce = 1.0f;
    public float falloutRumbeLength = 1.0f;

    public float hitRumbleForceMin = 0.2f;
    public float hitRumbleForceMax = 1.0f;
    public float hitRumbleLength = 0.2f;

}

[System.Serializable]
public class HitTypeOptions : ICloneable
{
    /// <summary>
    /// This flag is not serialized, so it resets to false whenever the object is loaded or cloned.
    /// </summary>
    [NonSerialized]
    public bool editorToggle = false;

    public ParticleInfo particleInfo;
    public HitSoundType hitSound;
    public bool orientToHitDirection = true;
    public bool disableHurtAnimation = false;
    public bool dontSpawnHit = false;
    public bool debugPauseOnSpawn = false;

    /// <summary>
    /// This defers to CloneObject.Clone; cast the returned object back to HitTypeOptions.
    /// </summary>
    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}

/// <summary>
/// Per-hit value snapshot combining a HitTypeOptions with the strength of that hit.
/// </summary>
public struct HitTypeInstance
{
    public ParticleInfo particleInfo;
    public HitSoundType hitSound;
    public bool orientToHitDirection;
    public bool disableHurtAnimation;
    public HitStrengh hitStrength;
    public bool dontSpawnHit;
    public bool debugPauseOnSpawn;

    public HitTypeInstance(HitTypeOptions hitType, HitStrengh strength)
    {
        particleInfo = hitType.particleInfo;
        hitSound = hitType.hitSound;
        orientToHitDirection = hitType.orientToHitDirection;
        disableHurtAnimation = hitType.disableHurtAnimation;
        hitStrength = strength;
        dontSpawnHit = hitType.dontSpawnHit;
        // When dontSpawnHit is set, the instance carries no particle prefab and no hit sound.
        if (dontSpawnHit)
        {
            particleInfo.prefab = null;
            hitSound = HitSoundType.None;
        }
        debugPauseOnSpawn = hitType.debugPauseOnSpawn;
    }

}

[System.Serializable]
public class FxMaterials
{
    public Material fxMatFrozen;
    public Material fxMatLockedInput;
    public Material fxMatInvincible;
    public Material fxMatEnraged;
    public Material fxMatGhostMovingAround;
    public Material fxMatElectrocutedBlack;
    public Material fxMatElectrocutedLighting;
    public Material fxMatPoisoned;
    public Material fxMatOnFire;
    public Material fxMatDebugStunned;
    public Material fxMatDebugInvincible;
    public Material fxTeamRed;
    public Material fxTeamBlue;
}
