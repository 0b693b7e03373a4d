/*
 * Serializable hit resolution settings: knockback and stun scaling, hit-freeze frame and
 * camera-shake ranges, electric and poison variants, force limits, respawn and invincibility
 * timings, per-weight hit type options, and the particles, mixer groups and sounds for knockback
 * and each hit material at several sizes. It holds only data and defaults.
 */
using System;
using UnityEngine.Audio;

[Serializable]
public class HitOptions
{
    public int knockbackEffectsDelay = 4;
    /// <summary>
    /// These two multipliers are const, so every instance shares them, Unity does not serialize
    /// them, and they cannot be tuned in the inspector like the fields around them.
    /// </summary>
    public const float knockbackMultiplier = 0.23f;
    public const float stuntimeMultiplier = 0.406f;

    /// <summary>
    /// A pair of frame bounds that defaults to a range of 2 to 8 frames.
    /// </summary>
    public int minFreezeFrames = 2;
    public int maxFreezeFrames = 8;

    /// <summary>
    /// Shake bounds for freezes; electric hits have their own stronger default pair, 0.5 to 0.8
    /// instead of 0.3 to 0.6.
    /// </summary>
    public float freezeShakeMin = 0.3f;
    public float freezeShakeMax = 0.6f;
    public float freezeShakeElectricMin = 0.5f;
    public float freezeShakeElectricMax = 0.8f;
    public float electricuteEffectLength = 1f;
    public float electrocuteKnockbackMultiplier = 1.2f;

    public float freezeMultiplier = 0.39f;
    public float electricHitFreezeMultiplier = 2f;

    public float damageMultiplier = 1f;
    public float knockbackBaseOffset = 1f;
    public float knockBackHorizontalForceDetoration = 1f;
    public float lightHurtLimit = 4f;
    public float launcherForceLimit = 50f;
    public float freezeForceLimit = 28f;
    public float shakeForceLimit = 50f;
    public float timeToRespawnCharacterAfterDeath = 1f;
    public float magicAngleForceLimit = 50f;
    public float clearLauncherParticlesApexTimeOffset = 1f;
    public float maxHorizontalSlideForce = 10f;
    public float comboBreakerInvincibilityTime = 1f;

    /// <summary>
    /// One options set for each hit weight, from armored through heavy.
    /// </summary>
    public HitTypeOptions armoredHit;
    public HitTypeOptions weakHit;
    public HitTypeOptions mediumHit;
    public HitTypeOptions heavyHit;

    public ParticleInfo knockbackFlyDustParticles;
    public ParticleInfo knockbackLauncherFlyDustParticles;
    public ParticleInfo hitLevelBoundParticles;

    public AudioMixerGroup knockbackAudioOutput;
    public AudioMixerGroup hitLayersAudioOutput;
    /// <summary>
    /// Most hit kinds have S, M and L sound variants; layer hits add second variants, and laser and
    /// stab have a single entry each.
    /// </summary>
    public SoundEffect soundKnockbackFlyS;
    public SoundEffect soundKnockbackFlyM;
    public SoundEffect soundKnockbackFlyL;
    public SoundEffect soundKnockoutStage;

    public SoundEffect soundHitLayerS;
    public SoundEffect soundHitLayerS2;
    public SoundEffect soundHitLayerM;
    public SoundEffect soundHitLayerM2;
    public SoundEffect soundHitLayerL;
    public SoundEffect soundHitLayerL2;

    public SoundEffect soundHitPunchS;
    public SoundEffect soundHitPunchM;
    public SoundEffect soundHitPunchL;

    public SoundEffect soundHitKickS;
    public SoundEffect soundHitKickM;
    public SoundEffect soundHitKickL;

    public SoundEffect soundHitMagicS;
    public SoundEffect soundHitMagicM;
    public SoundEffect soundHitMagicL;

    public SoundEffect soundHitLaser;

    public SoundEffect soundHitClawsS;
    public SoundEffect soundHitClawsM;
    public SoundEffect soundHitClawsL;

    public SoundEffect soundHitSlashS;
    public SoundEffect soundHitSlashM;
    public SoundEffect soundHitSlashL;
    public SoundEffect soundHitSlashStab;

    public SoundEffect soundHitIceS;
    public SoundEffect soundHitIceM;
    public SoundEffect soundHitIceL;

    public SoundEffect soundHitFireS;
    public SoundEffect soundHitFireM;
    public SoundEffect soundHitFireL;

    public SoundEffect soundHitElectricityS;
    public SoundEffect soundHitElectricityM;
    public SoundEffect soundHitElectricityL;

    public SoundEffect soundHitPoisonS;
    public SoundEffect soundHitPoisonM;
    public SoundEffect soundHitPoisonL;

    public ParticleInfo freezeFx;
    public SoundEffect freezeSound;
    public SoundEffect unfreezeSound;

    public UnityEngine.GameObject poisonEffect;

    public ParticleInfo meteorCancelFx;
    public SoundEffect meteorCancelSound;

    public bool shakeCamOnHit = true;
    /// <summary>
    /// Range only makes the inspector show a 0 to 10 slider, so values assigned from code are not
    /// clamped.
    /// </summary>
    [UnityEngine.Range(0f, 10f)]
    public int shakeVibration = 2;

    public float mintShakeStrenght = 1f;
    public float maxShakeStrenght = 10f;
}
