/*
 * Reusable runtime state for the move a character is performing. Fixed pools of 20 per-element
 * flags and objects are allocated once; SetMove loads a MoveInfo, resets only as many entries as
 * the move has elements, and throws if a move has more than 20. Frame counters compared with
 * customFAF and totalFrames answer whether the move can be left. Kill stops the tracked effects
 * and sounds before dropping the move, and CastProjectile gives CustomMoveLogic the first chance
 * to produce a projectile before falling back to a pooled spawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CurrentMoveInfo
{
    #region Private variables

    private MoveInfo _move;
    /// <summary>
    /// Effects and sounds registered during the move, to be stopped by AutoKillFx, AutoKillSounds
    /// or Kill.
    /// </summary>
    private List<FxActivator> _autoKillFx;
    private List<SoundFxActivator> _autoKillSounds;

    #endregion Private variables

    #region Public variables
    public ForwardDataComposite forwardedData;
    /// <summary>
    /// These arrays run parallel to the move's frameLinks, particleEffects, soundEffects,
    /// appliedForces, bodyPartVisibilityChanges and opponentOverride; only the first N entries, N
    /// being the move's count, are meaningful, and later slots can keep values from an earlier
    /// move.
    /// </summary>
    public bool[] frameLinksCancelable;
    public bool[] particleEffectsCasted;
    public bool[] soundEffectsCasted;
    public AppliedForceChanges[] appliedForcesChanges;
    public bool[] bodyPartVisibilityChangesCasted;
    public bool[] opponentOverrideCasted;
    /// <summary>
    /// One HitInstance per move hit, each reset against its hit in SetMove.
    /// </summary>
    public HitInstance[] hitChanges;
    public bool hitConfirm;
    public Hit landedSweetSpotHit;
    public ICustomMoveLogic CustomMoveLogic;

    public CurrentMoveInfo()
    {
        // Fixed capacity of 20 per element kind; SetMove throws ApplicationException for a move
        // that needs more.
        frameLinksCancelable = new bool[20];
        particleEffectsCasted = new bool[20];
        soundEffectsCasted = new bool[20];
        appliedForcesChanges = new AppliedForceChanges[20];
        for (int i = 0; i < 20; i++)
        {
            appliedForcesChanges[i] = new AppliedForceChanges();
        }
        bodyPartVisibilityChangesCasted = new bool[20];
        opponentOverrideCasted = new bool[20];
        hitChanges = new HitInstance[20];
        for (int i = 0; i < 20; i++)
        {
            hitChanges[i] = new HitInstance();
        }
        // Initial capacity only; the lists grow when more are added.
        _autoKillFx = new List<FxActivator>(10);
        _autoKillSounds = new List<SoundFxActivator>(10);
    }

    public MoveInfo Move
    {
        get { return _move; }
    }

    /// <summary>
    /// Used to determine if the moves has just started
    /// </summary>
    public bool IsJustStarted { get; set; }

    /// <summary>
    /// Where is this move cancelable
    /// </summary>
    public bool cancelable { get; set; }

    ///<summary>Current animation frame, counted from the beginning of the move</summary>
	public int currentFrame { get; set; }

    /// <summary>
    /// Move duration in frames
    /// </summary>
	public int totalFrames { get; set; }

    /// <summary>
    /// Move normalized time progress bar
    /// </summary>
	public float normalizedTime { get; set; }	//normalized time progress bar

    ///<summary>FAF frames, except recovery</summary>
    public float customFAF { get; set; }

    /// <summary>
    /// Generalized custom variable to override the start up
    /// </summary>
    public int overrideStartupFrame { get; set; }

    ///<summary> If the move should treat a block as a hit</summary>
    public bool hitConfirmOnBlock { get; set; }

    ///<summary>If the move should treat a parry as a hit</summary>
    public bool hitConfirmOnParry { get; set; }

    ///<summary>If the move hit confirmed</summary>
    public bool hitConfirmOnStrike { get; set; }

    /// <summary>
    /// That is for selecting the move animation based on parameters
    /// </summary>
    public bool hitAnimationOverride { get; set; }

    /// <summary>
    /// Is FAF registered when the move ended?
    /// </summary>
    public bool onlyAttackFAF { get; set; }

    public CurrentFrameData currentFrameData { get; set; }
    #endregion Public variables

    /// <summary>
    /// If the basic move ended
    /// </summary>
    public bool BasicMoveFAFPassed
    {
        get
        {
            // Example with totalFrames 30 and customFAF 20: with onlyAttackFAF set it passes at
            // frame 31, otherwise at frame 21.
            return onlyAttackFAF ? currentFrame > totalFrames
                                       //do not consider the recovery time
                                       : currentFrame > customFAF;
        }
    }

    ///<summary> If the current frame is above FAF </summary>
    public bool FAFPassed
    {
        get
        {
            // Uses >=, unlike BasicMoveFAFPassed, so with customFAF 20 this is already true at
            // frame 20.
            return currentFrame >= customFAF;
        }
    }

    #region Methods
    ///<summary>reload all moveInfo variables</summary>
    public void SetMove(MoveInfo newMove)
    {
        _move = newMove;
        // Cleared so logic from the previous move cannot act on the new one; callers that need it
        // assign it after SetMove.
        CustomMoveLogic = null;

        IsJustStarted = true;
        cancelable = false;

        currentFrame = 0;
        totalFrames = _move.totalFrames;
        normalizedTime = 0;

        overrideStartupFrame = 0;
        hitConfirmOnBlock = false;
        hitConfirmOnParry = false;
        hitConfirmOnStrike = false;
        hitAnimationOverride = false;

        currentFrameData = CurrentFrameData.Any;
        hitConfirm = false;

        customFAF = _move.customFAF;
        onlyAttackFAF = _move.onlyAttackFAF;

        // Each check runs before its loop so no array is indexed past its end; when it throws, the
        // fields above already describe the new move.
        if (_move.frameLinks.Length > frameLinksCancelable.Length)
            throw new ApplicationException("frameLinksCancelable array too small for move " + _move + "!");
        for (int i = 0, iLen = _move.frameLinks.Length; i < iLen; i++)
        {
            frameLinksCancelable[i] = false;
        }

        if (_move.particleEffects.Length > particleEffectsCasted.Length)
            throw new ApplicationException("particleEffectsCasted array too small for move " + _move + "!");
        for (int i = 0, iLen = _move.particleEffects.Length; i < iLen; i++)
        {
            particleEffectsCasted[i] = false;
        }

        if (_move.soundEffects.Length > soundEffectsCasted.Length)
            throw new ApplicationException("soundEffectsCasted array too small for move " + _move + "!");
        for (int i = 0, iLen = _move.soundEffects.Length; i < iLen; i++)
        {
            soundEffectsCasted[i] = false;
        }

        if (_move.appliedForces.Length > appliedForcesChanges.Length)
            throw new ApplicationException("appliedForcesChanges array too small for move " + _move + "!");
        for (int i = 0, iLen = _move.appliedForces.Length; i < iLen; i++)
        {
            // Existing objects are reset rather than reallocated, keeping SetMove free of new
            // allocations.
            appliedForcesChanges[i].Reset();
        }

        if (_move.bodyPartVisibilityChanges.Length > bodyPartVisibilityChangesCasted.Length)
            throw new ApplicationException("bodyPartVisibilityChangesCasted array too small for move " + _move + "!");
        for (int i = 0, iLen = _move.bodyPartVisibilityChanges.Length; i < iLen; i++)
        {
            bodyPartVisibilityChangesCasted[i] = false;
        }

        if (_move.opponentOverride.Length > opponentOverrideCasted.Length)
            throw new ApplicationException("opponentOverrideCasted array too small for move " + _move + "!");
        for (int i = 0, iLen = _move.opponentOverride.Length; i < iLen; i++)
        {
            opponentOverrideCasted[i] = false;
        }

        if (_move.hits.Length > hitChanges.Length)
            throw new ApplicationException("hitChanges array too small for move " + _move + "!");
        for (int i = 0, j = _move.hits.Length; i < j; i++)
        {
            // Each HitInstance is reset against the matching hit; instances past the move's hit
            // count keep their old contents.
            hitChanges[i].Reset(_move.hits[i]);
        }
    }

    ///<summary> Kill the whole move </summary>
    public void Kill()
    {
        // Must run before _move is nulled, because AutoKillFx returns early when there is no move.
        AutoKillFx();
        AutoKillSounds();
        _move = null;
        // hitConfirm, the frame counters and the cast flags keep their values until the next
        // SetMove.
        landedSweetSpotHit = null;
    }

    public void AddAutoKillFx(FxActivator fx)
    {
        if (fx)
        {
            _autoKillFx.Add(fx);
        }
    }

    public void AutoKillFx()
    {
        // With no move the list is neither stopped nor cleared, so its entries wait for a later
        // call.
        if (!_move)
        {
            return;
        }
        for (int i = _autoKillFx.Count - 1; i >= 0; i--)
        {
            FxActivator fx = _autoKillFx[i];
            // Unity's object tests also reject destroyed components; inactive or destroyed effects
            // are skipped.
            if (fx && fx.gameObject && fx.gameObject.activeSelf)
            {
                fx.StopEmission(true, false);
            }
        }
        // The list is emptied whether or not each entry was stopped.
        _autoKillFx.Clear();
    }

    public void AddAutoKillSound(SoundFxActivator sound)
    {
        if (sound)
        {
            _autoKillSounds.Add(sound);
        }
    }

    public void AutoKillSounds()
    {
        // Unlike AutoKillFx, this runs even when no move is set.
        for (int i = _autoKillSounds.Count - 1; i >= 0; i--)
        {
            SoundFxActivator sound = _autoKillSounds[i];
            if (sound && sound.gameObject && sound.gameObject.activeSelf)
            {
                sound.Deactivate();
            }
        }
        _autoKillSounds.Clear();
    }

    public ProjectileController CastProjectile(Projectile projectile, BrawlerCharacter character)
    {
        ProjectileController projectileController = null;
        bool skipSpawn = false;

        if (CustomMoveLogic != null)
        {
            // Custom logic goes first; a null result falls through to the default spawn, except
            // for ProjectileSpawnPerCharacter, where null is returned as is.
            projectileController = CustomMoveLogic.CastProjectile(projectile, this);
            if (CustomMoveLogic is ProjectileSpawnPerCharacter)
            {
                skipSpawn = true;
            }
        }

        if (projectileController == null && !skipSpawn)
        {
            projectileController = SpawnProjectile(projectile, character);
        }
        return projectileController;
    }

    public ProjectileController SpawnProjectile(Projectile projectile, BrawlerCharacter character)
    {
        ProjectileController projectileController = null;
        // Without a prefab nothing spawns, no singleton is registered, and null is returned.
        if (projectile.projectilePrefab != null)
        {
            // Reuses an instance from ObjectPool; the prefab may lack a ProjectileController,
            // which is handled below.
            projectileController = ObjectPool.GetObject(projectile.projectilePrefab).GetComponent<ProjectileController>();
            if (projectileController != null)
            {
                // Spawn position comes from the character's configured body part for this
                // projectile.
                projectileController.Spawn(projectile, character, this, character.HitBoxesScript.GetBodyPartPosition(projectile.bodyPart));
                // Registered only after a successful spawn; removal goes through
                // RemoveProjectileSingletonInternal, which CameoCharacter extends.
                character.AddProjectileSingleton(projectile);
            }
            else
            {
                Debug.LogError("Can't cast projectile " + projectile.projectilePrefab + ". ProjectileController not found!");
            }
        }
        return projectileController;
    }

    #endregion Methods

    public void SetParticleEffectsCasted(bool casted)
    {
        if (!_move)
        {
            return;
        }

        // Only the current move's entries change; with 3 particle effects, indices 0 to 2 are set
        // and 3 to 19 are left alone.
        for (int ii = 0, len = _move.particleEffects.Length; ii < len; ii++)
        {
            particleEffectsCasted[ii] = casted;
        }
    }

    public void SetSoundEffectsCasted(bool casted)
    {
        if (!_move)
        {
            return;
        }
        for (int ii = 0, len = _move.soundEffects.Length; ii < len; ii++)
        {
            soundEffectsCasted[ii] = casted;
        }
    }
}
