/*
 * Runs a fighting-game character on top of its required movement and hitbox components. Initialize
 * wires up the helpers, effects, pooled buffers and the player-index UI. A possessing controller
 * then drives the character, and DoUpdate runs on each tick. Moves enter through SetCurrentMove
 * and leave through KillCurrentMove, which undoes per-move invincibility, gear hiding and
 * body-part visibility, and records data to forward to linked follow-up moves. Buffered inputs
 * live in cachedMoves as StoredMove objects drawn from and returned to a recycling queue;
 * UpdateCacheMoves ages them and FindBestLinkMove matches them against the current move's frame
 * links.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Both required components are fetched with GetComponent, in Initialize and in the HitBoxesScript
/// getter, so they must sit on the same GameObject.
/// </summary>
[RequireComponent(typeof(CharacterMovement))]
[RequireComponent(typeof(HitBoxesScript))]
public class BrawlerCharacter : MonoBehaviour, IMovingPlatformReceiverInterface {

    #region Editor Properties
    /// <summary>
    /// Root of the visible model. CheckCorrectOrientation and Flip mirror its localScale.x when the
    /// character flips by mirroring, and Initialize and ResetCharacterMeshOffset put its local
    /// position back to zero.
    /// </summary>
    public Transform charRoot;
    /// <summary>
    /// Read only by GetOrientationAngle, which throws when this is unassigned.
    /// </summary>
    public Transform charPelvis;
    public Transform charNeck;
    public Animation dummyAnimation;
    public Transform dummy;
    public BoxCollider characterCollider;
    public BoxCollider characterPushCollider;
    public Animator smoothAnimator;
    /// <summary>
    /// Initialize captures the local position and rotation of each of these transforms, and every
    /// Activate restores them index by index.
    /// </summary>
    public Transform[] transformsToResetWhenActivating;
    #endregion

    #region Members
    /// <summary>
    /// Singleton projectile IDs currently alive for this character. Add checks Contains first, so
    /// an ID appears at most once. The list is created in Initialize and emptied on unpossess.
    /// </summary>
    [NonSerialized]
    protected List<int> activeSpecialSingletonProjectilesIDs;

    /// <summary>
    /// Created in Initialize, then destroyed in OnDestroy.
    /// </summary>
    PlayerIndexUI _playerIndexUI;
    protected MovesHelper _movesHelper;
    protected MecanimHelper _mecanimHelper;
    protected CharacterMovement _movementComponent;
    protected HitBoxesScript _hitboxesScript;
    CharacterMaterialFX _characterMaterialFX;
    KnockBackEffectsHolder _knockbackEffectsHolder;

    /// <summary>
    /// Pool of reusable StoredMove objects. Initialize fills it with Consts.STORED_MOVE_CACHE_SIZE
    /// entries, GetStoredMove takes from it, and ReturnStoredMove puts entries back.
    /// </summary>
    Queue<StoredMove> storedMoveCache;
    /// <summary>
    /// Parallel to transformsToResetWhenActivating: entry i holds the pose of transform i at the
    /// time Initialize ran.
    /// </summary>
    Vector3[] storedPositionsToReset;
    Quaternion[] storedRotationsToReset;

    /// <summary>
    /// Seconds spent idle with no move. It starts at 10 in Initialize, is reset to 0 by any
    /// activity in UpdateIndexUI, and is compared against the idle threshold there to show the
    /// index UI.
    /// </summary>
    private float _idleTimer;

    Transform _xForm;

    /// <summary>
    /// Gathers what a move being killed passes on to its linkable successors. SetCurrentMove reads
    /// the entry for the new move and then cleans the holder up.
    /// </summary>
    ForwardMoveDataHolder _forwardedMoveData;
    /// <summary>
    /// Scratch list, cleared on each kill, that gathers every linkable move of a charge move. Its
    /// preset capacity avoids regrowing it.
    /// </summary>
    List<MoveInfo> _tmpMovesToForwardData;

    /// <summary>
    /// Input buffer of pending moves. CacheMove replaces any entry with the same moveName, so each
    /// move name appears at most once.
    /// </summary>
    [NonSerialized]
    public List<StoredMove> cachedMoves;
    /// <summary>
    /// Null or empty both mean that no special moves are cached, as HasSpecialMovesCached treats
    /// them alike.
    /// </summary>
    [NonSerialized]
    public MoveInfo[] specialMoves;

    /// <summary>
    /// Number of input frames during which CanMeteorCancel(true) refuses. DoUpdate lowers it by one
    /// on each input frame.
    /// </summary>
    int _meteorCancelPenalty;
    #endregion

    #region Properties

    /// <summary>
    /// Reached through Player, so this stays unusable until Initialize, InitializeFake or
    /// OnPossessed has set _player.
    /// </summary>
    public BrawlerCharacterInfo CharacterInfo {
        get { return Player.PlayerSetup.Hero.UFECharacter; }
    }

    /// <summary>
    /// Gets the current characterScriptableObject.
    /// </summary>
    /// <value>The selected ufeCharacter.</value>
    public HeroInfo HeroInfo {
        get { return Player.PlayerSetup.Hero; }
    }

    public event Action OnCharacterFrozen;
    public event Action OnComboBreakerPerformed;
    public event Action<BrawlerCharacter> OnCharacterGrabbed;
    public event Action OnCharacterRespawned;

    public float IdleTimer {
        get { return _idleTimer; }
    }

    public float LastLedgeTongueRecoveryAt { get; set; }
    public virtual bool CanSprint {
        get { return true; }
    }

    public virtual float WalkSpeed {
        get { return CharacterInfo.physics.walkSpeed; }
    }

    public virtual float RunSpeed {
        get { return CharacterInfo.physics.speedOnGround; }
    }
    private BasicMoveInfo _currentBasicMove;
    public virtual BasicMoveInfo IdleBasicMove {
        get { return CharacterInfo.moveSet.basicMoves.bm_idle; }
    }

    /// <summary>
    /// Length of clip3 of the fall-down-back basic move, read once in Initialize.
    /// </summary>
    public float HurtKnockBackLauncherLoopLength { get; private set; }
    public BoxCollider CharacterCollider {
        get { return characterCollider; }
    }

    /// <summary>
    /// Transform cached in Initialize. DirectionSign reads it, so the facing queries need
    /// Initialize to have run.
    /// </summary>
    public Transform XFrom {
        get { return _xForm; }
    }

    public CharacterMaterialFX CharacterMaterialFX {
        get { return _characterMaterialFX; }
    }

    public BasicMoveInfo CurrentBasicMove {
        get {
            return _currentBasicMove; 
        }
        // Changes only when the value differs. The outgoing move is recorded as
        // MovesHelper.LastBasicMove unless it was null, so clearing and then setting a move keeps
        // the older LastBasicMove.
        set {
            if (value != this._currentBasicMove) {
                if (_currentBasicMove != null) {
                    MovesHelper.LastBasicMove = _currentBasicMove;
                }
                _currentBasicMove = value;
            }
        }
    }

    CurrentMoveInfo _currentMove;
    public CurrentMoveInfo CurrentMove {
        get { return _currentMove; }
    }

    public BrawlerCharacter Grabber { get; private set; }

    public int WavedashJumpInterruptAtFrame { get; set; }

    /// <summary>
    /// Scales weight by its multiplier. For example, weight 100 with multiplier 1.2 gives 120.
    /// </summary>
    public float KnockbackWeight {
        get {
            PhysicsData pd = CharacterInfo.physics;
            return (pd.weight * pd.knockbackWeightMultiplier);
        }
    }

    /// <summary>
    /// Looked up lazily. The toggle handler is subscribed only when the field is still empty, which
    /// is once for each component found.
    /// </summary>
    public HitBoxesScript HitBoxesScript {
        get {
            if (_hitboxesScript == null) {
                _hitboxesScript = GetComponent<HitBoxesScript>();
                _hitboxesScript.OnHitboxesToggled += _hitboxesScript_OnHitboxesToggled;
            }

            return _hitboxesScript;
        }
    }

    /// <summary>
    /// Mirrors each hitbox toggle into the material's invincibility look.
    /// </summary>
    void _hitboxesScript_OnHitboxesToggled (bool invicible) {
        CharacterMaterialFX.ToggleInvincible(invicible);
    }

    /// <summary>
    /// Gets the moves helper instance.
    /// </summary>
    /// <value>The moves helper.</value>
    public MovesHelper MovesHelper {
        // A plain object, not a component, created on first access. Initialize then calls its
        // Initialize with this character.
        get {
            if (_movesHelper == null) {
                _movesHelper = new MovesHelper();
            }
            return _movesHelper;
        }
    }

    /// <summary>
    /// Gets the mecanim helper instance.
    /// </summary>
    /// <value>The mecanim helper.</value>
    public MecanimHelper MecanimHelper {
        get {
            if (_mecanimHelper == null) {
                _mecanimHelper = new MecanimHelper();
            }
            return _mecanimHelper;
        }
    }

    /// <summary>
    /// Written by ToggleCharacterVisibility with the camera's raw visibility; it starts as true.
    /// </summary>
    bool _isVisible = true;
    public bool IsVisible {
        get { return _isVisible; }
    }

    public CharacterMovement Movement {
        get { return _movementComponent; }
    }

    public BrawlerCharacterController Controller { get; private set; }

    /// <summary>
    /// Is the character set in valid state?
    /// </summary>
    [SerializeField]
    CharacterBehaviorState _behaviourState;
    /// <summary>
    /// The setter is private; Initialize replaces the state with a fresh CharacterBehaviorState.
    /// </summary>
    public CharacterBehaviorState BehaviourState {
        get { return _behaviourState; }
        private set { _behaviourState = value; }
    }

    Player _player;

    public Player Player {
        get { return _player; }
    }

    /// <summary>
    /// Mathf.Sign returns 1 for zero, so a forward.x of exactly 0 counts as facing right.
    /// </summary>
    public bool IsFacingRight {
        get { return DirectionSign > 0; }
    }

    public float DirectionSign {
        get { return Mathf.Sign(XFrom.forward.x); }
    }

    /// <summary>
    /// True only when the current move is one of the six ledge-grab moves of the move set. With no
    /// current move it returns false.
    /// </summary>
    public bool IsLedgeGrabed {
        get {
            if (CurrentMove.Move) {
                if (CurrentMove.Move == CharacterInfo.moveSet.ledgeGrab ||
                    CurrentMove.Move == CharacterInfo.moveSet.ledgeGrabAttack ||
                    CurrentMove.Move == CharacterInfo.moveSet.ledgeGrabDash ||
                    CurrentMove.Move == CharacterInfo.moveSet.ledgeGrabFall ||
                    CurrentMove.Move == CharacterInfo.moveSet.ledgeGrabJump ||
                    CurrentMove.Move == CharacterInfo.moveSet.ledgeGrabTaken) {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Both particle descriptions are built in Initialize from the player's setup.
    /// </summary>
    public ParticleInfo EffectKnockbackTrail { get; private set; }
    public ParticleInfo EffectKO { get; private set; }


    #endregion

    #region Unity Events

    /// <summary>
    /// Only these two events are cleared here. The index UI object instantiated in Initialize is
    /// destroyed separately.
    /// </summary>
    void OnDestroy () {
        OnCharacterFrozen = null;
        OnComboBreakerPerformed = null;

        if (_playerIndexUI != null) {
            Destroy(_playerIndexUI.gameObject);
        }

        _playerIndexUI = null;
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// The order matters here. The components, state objects and lists are created before the four
    /// helpers' Initialize calls receive this character. MovesHelper.BasicMoves is read only after
    /// MovesHelper.Initialize has run. The transform poses are captured last, once the root
    /// position has been zeroed.
    /// </summary>
    public virtual void Initialize (Player p) {
        _movementComponent = GetComponent<CharacterMovement>();
        _characterMaterialFX = GetComponent<CharacterMaterialFX>();

        _characterMaterialFX.Initialize();
        _xForm = transform;

        if (_characterMaterialFX == null) {
            Debug.LogError("no CharacterMaterialFX on " + gameObject.name);
        }

        // Each call replaces the behaviour state, so flags such as invincibility or grabbed from
        // an earlier life do not carry over.
        BehaviourState = new CharacterBehaviorState();
        _player = p;
        _currentMove = new CurrentMoveInfo();
        _tmpMovesToForwardData = new List<MoveInfo>(30);
        _forwardedMoveData = new ForwardMoveDataHolder();

        // Starts empty; a null specialMoves means that nothing is cached.
        cachedMoves = new List<StoredMove>(100);
        specialMoves = null;
        activeSpecialSingletonProjectilesIDs = new List<int>(5);

        // Instantiated from the gameplay config prefab and bound to this character; OnDestroy
        // destroys it.
        _playerIndexUI = Instantiate(GameplayController.GAMEPLAY_CONFIG.playerIndexUIPrefab);
        _playerIndexUI.Init(this);

        MecanimHelper.Initialize(this);
        MovesHelper.Initialize(this);
        HitBoxesScript.Initialize(this);
        Movement.Initialize(this);

        charRoot.localPosition = Vector3.zero;
        _meteorCancelPenalty = 0;

        // The knockback trail sticks to the root without copying its rotation. Its duration
        // override is set to -1.
        EffectKnockbackTrail = new ParticleInfo() {
            prefab = p.PlayerSetup.EffectKnockbackTrail.knockbackFlyEffect,
            durationOverwrite = -1,
            stickyRotation = false,
            stick = true,
            bodyPart = BodyPart.root
        };

        EffectKO = new ParticleInfo() {
            prefab = p.PlayerSetup.EffectKO.koEffect,
            durationOverwrite = p.PlayerSetup.EffectKO.durationOverwrite,
        };

        _characterMaterialFX.SetCharacterSkin(Player.PlayerSetup.InGameColorInfo, false);

        // Gear is skipped only when the game mode is Party and the party mode is GoldenBelt at the
        // same time; every other combination applies it.
        if (Singleton<MenuSelections>.Instance.GameMode != GameMode.Party || Singleton<MenuSelections>.Instance.CurrentPartyMode != PartyGameMode.GoldenBelt) {
            _characterMaterialFX.SetGear(Player.PlayerSetup.Gear, Player.PlayerSetup.CharacterId);
        }

        // The team tint applies only in team games that are neither arcade delay-spawn nor arcade
        // final boss, and that are not played inside an arcade session.
        if (Singleton<MenuSelections>.Instance.Teams && Singleton<MenuSelections>.Instance.GameMode != GameMode.ArcadeDelaySpawn && Singleton<MenuSelections>.Instance.GameMode != GameMode.ArcadeFinalBoss && !(ArcadeModeManager.PlayingArcadeModeInThisSession)) {
            // Team index 0 gets the red material and every other index gets blue.
            Material mat = Player.PlayerSetup.TeamIndex == 0 ? GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxTeamRed : GameplayController.GAMEPLAY_CONFIG.fxMaterials.fxTeamBlue;

            if (mat) {
                _characterMaterialFX.SetTeamMaterial(mat);
            } else {
                Debug.LogError("Missing team material!");
            }         
        }

        HurtKnockBackLauncherLoopLength = MovesHelper.BasicMoves.bm_fallDownBack.clip3.length;
        _idleTimer = 10f;
        storedMoveCache = new Queue<StoredMove>();

        // Pre-fills the pool so that GetStoredMove allocates only after these entries are all in
        // use.
        for (int i = 0; i < Consts.STORED_MOVE_CACHE_SIZE; i++) {
            storedMoveCache.Enqueue(new StoredMove());
        }

        // Takes the poses the transforms have right now as the ones Activate restores.
        StoreTransformsToReset();
    }

    /// <summary>
    /// ResetTransformBeforeActivation indexes these arrays, so Initialize must run before the first
    /// Activate.
    /// </summary>
    void StoreTransformsToReset () {
        storedPositionsToReset = new Vector3[transformsToResetWhenActivating.Length];
        storedRotationsToReset = new Quaternion[transformsToResetWhenActivating.Length];

        for (int i = 0; i < transformsToResetWhenActivating.Length; i++) {
            storedPositionsToReset[i] = transformsToResetWhenActivating[i].localPosition;
            storedRotationsToReset[i] = transformsToResetWhenActivating[i].localRotation;
        }
    }

    void ResetTransformBeforeActivation () {
        for (int i = 0; i < transformsToResetWhenActivating.Length; i++) {
            Transform transformToReset = transformsToResetWhenActivating[i];
            transformToReset.localPosition = storedPositionsToReset[i];
            transformToReset.localRotation = storedRotationsToReset[i];
        }
    }

    /// <summary>
    /// Takes the player from the controller, replacing the one passed to Initialize.
    /// </summary>
    public virtual void OnPossessed (BrawlerCharacterController bcc) {
        Controller = bcc;
        _player = bcc.Player;
    }

    public virtual void OnUnpossessed () {

        // A newly possessed character therefore starts with no singleton projectiles registered.
        activeSpecialSingletonProjectilesIDs.Clear();
        Controller = null;
    }

    /// <summary>
    /// Called when the character falls out of play area.
    /// </summary>
    public virtual void Fallout () {
        Controller.ResetCharacterFallout();
    }

    /// <summary>
    /// Reuses a pooled StoredMove when one is available and overwrites every field, including
    /// resetting both direction signs to 0, which CacheMove fills in later. When the pool is empty
    /// it constructs a new object; returning that object later makes the pool larger.
    /// </summary>
    public StoredMove GetStoredMove (
        MoveInfo pMove, int pInputBuffer,  float pTime, int sFrame, 
        LinkType lTypes, StoredMove.StoredMoveType moveType, bool flip, bool chain, int triggeredInput = 0)
    {
        if (storedMoveCache.Count > 0) {
            StoredMove dequeued = storedMoveCache.Dequeue();
            dequeued.move = pMove;
            dequeued.inputBuffer = pInputBuffer;
            dequeued.time = pTime;
            dequeued.startUpFrame = sFrame;
            dequeued.linktype = lTypes;
            dequeued.storedMoveType = moveType;
            dequeued.horizontalDirectionSign = 0;
            dequeued.verticalDirectionSign = 0;
            dequeued.needsFlipping = flip;
            dequeued.exlusiveChainMove = chain;
            dequeued.triggeredInputIndex = triggeredInput;
            return dequeued;
        } else {
            return new StoredMove(pMove, pInputBuffer, pTime, sFrame, lTypes, moveType, flip, chain, triggeredInput);
        }
    }

    /// <summary>
    /// The object becomes eligible for reuse by GetStoredMove right away, so the caller must stop
    /// using sMove after this call.
    /// </summary>
    public void ReturnStoredMove (StoredMove sMove) {
        storedMoveCache.Enqueue(sMove);
    }

    /// <summary>
    /// Sets only the player and the material effects. Helpers, state, lists and the index UI stay
    /// unset.
    /// </summary>
    public void InitializeFake (Player p) {
        _player = p;
        _characterMaterialFX = GetComponent<CharacterMaterialFX>();
        _characterMaterialFX.Initialize();
    }

    /// <summary>
    /// Projectiles that are not singletons return false and leave the list untouched.
    /// </summary>
    public bool AddProjectileSingleton (Projectile p) {
        if (p.isSingleton) {
            return AddProjectileSingleton(p.singletonID);
        }

        return false;
    }

    /// <summary>
    /// Returns true only when the ID was newly added. A duplicate logs an error, with the ID cast
    /// to the enum for a readable name, and returns false.
    /// </summary>
    public bool AddProjectileSingleton (int singletonId) {
        if (!activeSpecialSingletonProjectilesIDs.Contains(singletonId)) {
            activeSpecialSingletonProjectilesIDs.Add(singletonId);
            return true;
        } else {
            Debug.LogError("Projectile singleton " + (SingletonSpecialProjectilesAndFX)singletonId + " already exists!");
        }

        return false;
    }

    public void RemoveProjectileSingleton (Projectile p, float seconds = 0) {
        if (p.isSingleton) {
            RemoveProjectileSingleton(p.singletonID, seconds);
        }
    }

    /// <summary>
    /// Removal always goes through the gameplay coroutine runner. A positive seconds value first
    /// waits that long in game time.
    /// </summary>
    public void RemoveProjectileSingleton (int singletonId, float seconds = 0) {
        GameplayController.Instance.StartGameplayCoroutine(RemoveProjectileSingletonCo(singletonId, seconds));
    }

    IEnumerator RemoveProjectileSingletonCo (int singletonId, float seconds) {
        if (seconds > 0) {
            yield return new WaitForGameTime(seconds);
        }

        // The list may be unset when the delayed removal fires, and this check skips the removal
        // in that case.
        if (activeSpecialSingletonProjectilesIDs != null) {
            RemoveProjectileSingletonInternal(singletonId);
        }
    }

    /// <summary>
    /// Returns false and logs when the ID is not registered.
    /// </summary>
    protected virtual bool RemoveProjectileSingletonInternal (int singletonId) {
        if (activeSpecialSingletonProjectilesIDs.Contains(singletonId)) {
            activeSpecialSingletonProjectilesIDs.Remove(singletonId);
            return true;
        } else {
            Debug.LogError("Tried to remove projectile singleton " + (SingletonSpecialProjectilesAndFX)singletonId + " but not found!");
        }

        return false;
    }

    /// <summary>
    /// Short-circuits, so a non-singleton projectile returns false without looking at the list.
    /// </summary>
    public bool CheckProjectileSingleton (Projectile p) {
        return p.isSingleton && CheckProjectileSingleton(p.singletonID);
    }

    public bool CheckProjectileSingleton (int singletonId) {
        return activeSpecialSingletonProjectilesIDs.Contains(singletonId);
    }

    /// <summary>
    /// Only stores the delay and force. CastAnimationEffects counts the delay down and plays the
    /// effects when it reaches zero. A framesDelay of 0 or less stores nothing.
    /// </summary>
    public void PlayKnockbackEffectsDelayed (int framesDelay, Vector2 force) {
        if (framesDelay > 0) {
            _knockbackEffectsHolder.delay = framesDelay;
            _knockbackEffectsHolder.lastForce = force;
        }
    }

    public void PlayTauntEmoji (StoreTauntEmoji storeTauntEmoji) {
        // Suppressed while a replay is being skipped, and when no emoji is given.
        if (storeTauntEmoji && !GameplayController.IsSkippingReplay) {
            _playerIndexUI.ShowEmoji(storeTauntEmoji.inGameEmojiTexture);
            Singleton<AudioManager>.Instance.PlayCharacterSound(this, EntryPoint.GLOBAL_CONFIG.miscOptions.soundShowEmoji);
        }
    }

    public void ShowProgressBar (float percent) {
        // Activates the bar only if it is inactive, then sets the fill each call.
        if (!_playerIndexUI.progressBar.gameObject.activeInHierarchy) {
            _playerIndexUI.progressBar.gameObject.SetActive(true);
        }

        _playerIndexUI.progressBar.fillAmount = percent;
    }

    public void HideProgressBar () {
        _playerIndexUI.progressBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses two thresholds on the hit magnitude. At or below the light-hurt limit nothing plays.
    /// Above it the trail plays. Above the launcher limit as well, the fly dust and a random fly
    /// sound are added; otherwise the player's light knockback sound plays. For example, with
    /// limits 5 and 12, a magnitude of 8 gives the trail and the light sound.
    /// </summary>
    public void PlayKnockBackEffects (Vector2 hitVector) {
        if (hitVector.magnitude > GameplayController.GAMEPLAY_CONFIG.hitOptions.lightHurtLimit) {
            FxActivator activator;

            activator = Singleton<ParticleEffectsHelper>.Instance.PlayParticleEffect(this, EffectKnockbackTrail);

            // Effects are registered with the holder only when they actually spawned, so the Stop
            // and Active queries see only live ones.
            if (activator != null) {
                _knockbackEffectsHolder.AddBaseKnockBackParticles(activator);
            }

            if (hitVector.magnitude > GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit) {
                if (GameplayController.DEBUG.enableDebugLogs) {
                    Debug.Log(this + ": AddKnockBackEffects LAUNCHER");
                }

                // The dust follows the root with no fixed duration and no sticky rotation,
                // matching the trail.
                ParticleInfo flyFX = GameplayController.GAMEPLAY_CONFIG.hitOptions.knockbackLauncherFlyDustParticles;
                flyFX.durationOverwrite = -1f;
                flyFX.stickyRotation = false;
                flyFX.stick = true;
                flyFX.bodyPart = BodyPart.root;

                activator = Singleton<ParticleEffectsHelper>.Instance.PlayParticleEffect(this, flyFX);

                if (activator != null) {
                    _knockbackEffectsHolder.AddLauncherKnockBackParticles(activator);
                }
                
                // Picks at random one of the two configured fly sounds.
                SoundEffect soundEffect = NordevexTools.GetRandom(GameplayController.GAMEPLAY_CONFIG.hitOptions.soundKnockbackFlyM, GameplayController.GAMEPLAY_CONFIG.hitOptions.soundKnockbackFlyL);
                SoundFxActivator soundActivator = Singleton<AudioManager>.Instance.PlayCharacterSound(this, soundEffect, GameplayController.GAMEPLAY_CONFIG.hitOptions.knockbackAudioOutput);

                if (soundActivator) {
                    _knockbackEffectsHolder.AddSoundFx(soundActivator);
                }
            } else {
                if (GameplayController.DEBUG.enableDebugLogs) {
                    Debug.Log(this + ": AddKnockBackEffects LIGHT");
                }
                Singleton<AudioManager>.Instance.PlayCharacterSound(this, Player.PlayerSetup.EffectKnockbackTrail.soundEffect, GameplayController.GAMEPLAY_CONFIG.hitOptions.knockbackAudioOutput);
            }
        }
    }

    /// <summary>
    /// The KO effect spawns at the fallout position and angle rather than on the character. Its
    /// sound is attached to the spawned effect's transform, and is skipped when the effect or the
    /// audio manager is missing.
    /// </summary>
    public void PlayFallOutEffects (Vector3 falloutPosition, float angle) {
        FxActivator activator = Singleton<ParticleEffectsHelper>.Instance.PlayParticleEffect(falloutPosition, EffectKO, false, angle);

        if (Singleton<AudioManager>.Instance && activator) {
            Singleton<AudioManager>.Instance.PlayGameplaySound(EntryPoint.GLOBAL_CONFIG.audioOptions.falloutAudioSourcePrefab, activator.transform, Player.PlayerSetup.EffectKO.soundKO, GameplayController.GAMEPLAY_CONFIG.hitOptions.knockbackAudioOutput);
        }
    }

    public bool KnockBackParticlesActive () {
        return _knockbackEffectsHolder.KnockBackParticlesActive();
    }

    public void StopKnockBackParticles () {
        _knockbackEffectsHolder.StopKnockBackParticles();
    }

    public void StopLauncherParticle () {
        _knockbackEffectsHolder.StopKnockbackLauncherParticles();
    }

    public bool LauncherParticlesActive () {
        return _knockbackEffectsHolder.LauncherParticlesActive();
    }

    /// <summary>
    /// Plays the effects and sounds due on the current animation frame. A move animation plays only
    /// when it belongs to the current move. Otherwise a basic move's frame is computed from the
    /// seconds played, the fps and the speed. After that, any pending delayed knockback is counted
    /// down.
    /// </summary>
    public void CastAnimationEffects () {

        AnimationData data = MecanimHelper != null ? MecanimHelper.CurrentAnimationData : null;

        if (data == null) {
            return;
        }

        if (data.move && data.move == _currentMove.Move) {

            if (Singleton<ParticleEffectsHelper>.Instance) {
                Singleton<ParticleEffectsHelper>.Instance.PlayCurrentAnimationEffectsForFrame(_currentMove, this);
            }

            if (Singleton<AudioManager>.Instance) {
                Singleton<AudioManager>.Instance.PlayMoveSoundsForCurrentFrame(_currentMove, this);
            }

        } else if (data.basicMove != null) {
            int currentFrame;

            // A blend tree has no single stored speed, so the speed of the currently playing clip
            // is used instead.
            if (data.basicMove.IsBlendTree) {
                currentFrame = MecanimHelper.GetFrame(data.secondsPlayed, EntryPoint.PRELOADED_CONFIG.fps, MecanimHelper.GetCurrentClipSpeed());
            } else {
                currentFrame = MecanimHelper.GetFrame(data.secondsPlayed, EntryPoint.PRELOADED_CONFIG.fps, data.speed);
            }

            if (Singleton<ParticleEffectsHelper>.Instance) {
                Singleton<ParticleEffectsHelper>.Instance.PlayCurrentAnimationEffectsForFrame(data.basicMove, this, currentFrame);
            }

            if (Singleton<AudioManager>.Instance) {
                Singleton<AudioManager>.Instance.PlayBaicMoveSoundsForCurrentFrame(data.basicMove, this, currentFrame);
            }
        }

        // The delay counts down only on frames where the character is not frozen. When it reaches
        // zero the stored force plays only if the character is still in a hurt basic move;
        // otherwise nothing plays and the delay stays at zero.
        if (GameplayController.Instance && _knockbackEffectsHolder.delay > 0 && !GameplayController.Instance.IsFrozen(this, true)) {
            _knockbackEffectsHolder.delay--;

            if (_knockbackEffectsHolder.delay == 0
                && MovesHelper.IsHurtBasicMove(CurrentBasicMove)) {
                PlayKnockBackEffects(_knockbackEffectsHolder.lastForce);
            }    
        }
    }

    /// <summary>
    /// Puts the mesh root back at its zeroed position with motion blur turned on.
    /// </summary>
    public void ResetCharacterMeshOffset () {
        CharacterMaterialFX.ToggleMotionBlur(true);
        charRoot.localPosition = Vector3.zero;
    }

    void LogMoveStart (MoveInfo _currentMove) {
    }

    public void StartComboBreaker () {
        if (OnComboBreakerPerformed != null) {
            OnComboBreakerPerformed();
        }
    }

    /// <summary>
    /// Does nothing when there is no gameplay controller instance. Otherwise invincibility turns on
    /// at once and turns off after the given game time.
    /// </summary>
    public void SetInvicibleTimed (float invincibilityTime) {
        if (GameplayController.Instance) {
            GameplayController.Instance.StartGameplayCoroutine(SetInvincibleCO(invincibilityTime));
        }
    }

    IEnumerator SetInvincibleCO (float time) {
        SetInvincibleState(true);

        yield return new WaitForGameTime(time);

        SetInvincibleState(false);
    }

    /// <summary>
    /// On a grab, the grabber is recorded and the event fires. The character is then detached from
    /// any moving platform, so the platform stops carrying it. Releasing only clears the grabber;
    /// the grabbed flag follows the argument either way.
    /// </summary>
    public void SetGrabbedState (bool grabbed, BrawlerCharacter grabber) {
        if (grabbed) {
            Grabber = grabber;

            if (OnCharacterGrabbed != null) {
                OnCharacterGrabbed(grabber);
            }

            if (Movement.State.OnMovingPlatform) {
                Movement.State.MovingPlatform.RemoveObject(this);
                Movement.State.MovingPlatform = null;
                Movement.State.OnMovingPlatform = false;
            }
        } else {
            Grabber = null;
        }

        BehaviourState.IsGrabbed = grabbed;
       
    }

    /// <summary>
    /// For setting the character invincible properly
    /// </summary>
    public void SetInvincibleState (bool turnOn) {
        // The state is unset before Initialize, and the call is ignored then.
        if (BehaviourState == null) {
            return;
        }
        
        // Not previously invincible. Setting invincibility.
        if (turnOn && !BehaviourState.IsInvincible) {
            if (HitBoxesScript) {
                HitBoxesScript.HideHitBoxes(true);
            }
        } else if (!turnOn && BehaviourState.IsInvincible) {// Previously invincible. Setting not invincible.
            if (HitBoxesScript) {
                HitBoxesScript.HideHitBoxes(false);
            }
        }

        BehaviourState.IsInvincible = turnOn;
    }

    /// <summary>
    /// Ensures the players orientation is correct.
    /// This is the default function for checking a character's visual orientation. This only works for characters rotating around the Y axis.
    /// </summary>
    public virtual void CheckCorrectOrientation () {
        // Snaps the rotation to +90 or -90 degrees about Y according to the sign of forward.x,
        // with 0 counted as right. With mirroring, the model scale's x sign is made to match:
        // positive for right, negative for left.
        Vector3 charScale = charRoot.localScale;

        if (transform.forward.x >= 0) {
            transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));

            if (CharacterInfo.flipByMirroring) {
                if (charScale.x < 0) {
                    charScale.x *= -1;
                }
            }
        } else {
            transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0));

            if (CharacterInfo.flipByMirroring) {
                if (charScale.x > 0) {
                    charScale.x *= -1;
                }
            }
        }

        charRoot.localScale = charScale;
    }

    /// <summary>
    /// Gets the pelvis rotation angle [0..360].
    /// This functions relies specifically on having a Transform in your hierarchy named "charPelvis"
    /// </summary>
    /// <returns>The pelvis angle.</returns>
    public float GetOrientationAngle () {
        // Measures the angle of the pelvis up vector, projected onto the XY plane, from +X.
        // Vector3.Angle returns only 0 to 180, so a negative y is reflected. For example, an up
        // vector of (0, -1) gives 90, which becomes 270.
        if (charPelvis) {
            float a = Vector3.Angle(new Vector3(charPelvis.up.x, charPelvis.up.y, 0), Vector3.right);

            if (charPelvis.up.y < 0) {
                a = 360 - a;
            }

            return a;
        } else {
            throw new System.Exception("charPelvis not setup for " + HeroInfo.CharacterId);
        }
    }

    /// <summary>
    /// Changes the current direction the character is facing.
    /// This is the default function for flipping a character.To work properly, the function relies on having a Transform named "charRoot" in your hierarchy which represents the root Transform of your model. This function also assumes the y coordinate does not change in your forward/rotation calculations.
    /// </summary>
    public virtual void Flip () {
        // Turns half a circle in place. With mirroring, each call also negates the root's x scale,
        // so two flips restore it.
        transform.Rotate(Vector3.up, 180f, Space.Self);

        if (CharacterInfo.flipByMirroring) {
            charRoot.localScale = new Vector3(-1 * charRoot.localScale.x, charRoot.localScale.y, charRoot.localScale.z);
        }
    }

    /// <summary>
    /// Clearing the X component also clears momentum; clearing only Y leaves momentum alone.
    /// </summary>
    public virtual void ResetForces (bool resetX, bool resetY) {
        Movement.ResetExternalForces(resetX, resetY);

        if (resetX) {
            Movement.ResetMomentum();
        }
    }

    public virtual void SetConstantHitForce (Vector3 force) {
        Movement.SetConstantHitForce(force);
    }

    public virtual void AddConstantHitForce (Vector3 force) {
        Movement.AddConstantHitForce(force);
    }

    public virtual void SetHitForce (Vector3 force) {
        Movement.SetSelfAppliedHitForce(force);
    }

    public virtual void AddHitForce (Vector3 force) {
        Movement.AddSelfAppliedHitForce(force);
    }

    public virtual void AddGlobalForce (Vector3 force) {
        Movement.AddForce(force);
    }

    /// <summary>
    /// Builds a Vector2, so it takes the overload that resets momentum and jump state first. A
    /// Vector3 argument instead takes the self-applied force path, which does not reset them.
    /// </summary>
    public virtual void AddHitForce (float forward, float up) {
        AddHitForce(new Vector2(forward, up));
    }

    public virtual void AddHitForce (Vector2 force) {
        Movement.ResetMomentum();
        Movement.ResetJumpVars();
        Movement.AddHitForce(force);
    }

    /// <summary>Activates the character.</summary>
    /// <description>Called by this.movesHelper when character is selected.</description>
    public void Activate () {
        // The stored poses are restored before the object turns active, so the first active frame
        // already uses them.
        enabled = true;
        ResetTransformBeforeActivation();
        gameObject.SetActive(true);
    }

    /// <summary>Deactivates the character.</summary>
    /// <description>Called by this.movesHelper when a different character becomes the primary.</description>
    public void Deactivate () {
        // Both kills need a controller. The grab victim's move is killed first, then this
        // character's own.
        if (Controller && Controller.GrabVictim) {
            Controller.GrabVictim.KillCurrentMove(null, false);
        }

        // The current move is killed only while a controller possesses the character.
        if (Controller && Controller.Character.CurrentMove != null) {
            Controller.Character.KillCurrentMove(null, false);
        }

        enabled = false;
        gameObject.SetActive(false);
    }

    Outline[] outlines;
    const float delayToShowRadarDot = 0.2f;
    float characterInvisibleTimer = 0; 

    /// <summary>
    /// Shows a radar dot once the character has been off camera for at least delayToShowRadarDot
    /// seconds; a meteor counts as on camera. Each off-camera update adds the fixed or frame delta
    /// to match the update type, so at 60 updates per second the dot appears after about 12
    /// updates. A disabled character always has its dot turned off.
    /// </summary>
    internal void ToggleCharacterVisibility (Com.LuisPedroFonseca.ProCamera2D.CameraTarget cT, bool isVisible, Com.LuisPedroFonseca.ProCamera2D.UpdateType updateType) {
        if (enabled) {
            if (isVisible || cT.BrawlerCharacter.BehaviourState.InMeteor) {
                characterInvisibleTimer = 0;

                if (!_isVisible) {
                    if (GameplayController.Instance) {
                        GameplayController.Instance.DisableRadarDot(cT);
                    }
                }
            } else {
                characterInvisibleTimer += updateType == Com.LuisPedroFonseca.ProCamera2D.UpdateType.FixedUpdate ? Time.fixedDeltaTime : Time.deltaTime;

                if (characterInvisibleTimer >= delayToShowRadarDot && GameplayController.Instance) {
                    GameplayController.Instance.ShowRadarDot(cT);
                }
            }
        } else {
            if (GameplayController.Instance) {
                GameplayController.Instance.DisableRadarDot(cT);
            }
        }

        // Stores the raw camera visibility, even when a meteor made the character count as
        // visible.
        _isVisible = isVisible;
    }

    /// <summary>
    /// Only the first application resets the fractional damage and turns on the tint. Reapplying
    /// while poisoned overwrites the length and the rate and keeps the damage already accumulated.
    /// </summary>
    public void PoisonCharacter (float lenght, float dps) {
        if (!BehaviourState.IsPoisoned) {
            partialPoisonDamage = 0f;
            _characterMaterialFX.TogglePoisoned(true, 1f);

            BehaviourState.IsPoisoned = true;
        }

        this.poisonLength = lenght;
        this.poisonDPS = dps;
    }

    float poisonLength;
    float poisonDPS;
    float partialPoisonDamage;  

    public void FreezeCharacter (float freezeFadeLength, float delay) {
        // The visual freeze is skipped while a replay is being skipped, but the event fires either
        // way.
        if (!GameplayController.IsSkippingReplay) {
            _characterMaterialFX.ToggleFrozen(true, freezeFadeLength);
            _characterMaterialFX.FadeFreeze(true, freezeFadeLength, delay);      
        }

        if (OnCharacterFrozen != null) {
            OnCharacterFrozen();
        }

    }

    /// <summary>
    /// Called when character gets out of play area.
    /// Returns true when recovery is possible
    /// </summary>
    public virtual bool RecoveryPossible () {
        return !BehaviourState.RecoveryPerformed;
    }

    /// <summary>
    /// Activates, places and orients the character, then starts idle. A meteor spawn is used when
    /// requested, unless the character is a ghost, and costs one available jump. Otherwise the
    /// character gets the configured respawn invincibility.
    /// </summary>
    public virtual void RespawnCharacter (Vector3 resetPosition, Quaternion resetRotation, bool useMeteor) {
        Activate();
        Movement.SetPositionAndRotation(resetPosition, resetRotation);
        CheckCorrectOrientation();
        MovesHelper.Idle_Start();

        if (useMeteor && !BehaviourState.IsGhost) {
            SetCurrentMove(CharacterInfo.moveSet.spawnMeteor);
            BehaviourState.AvailableJumps--;
        } else {
            SetInvicibleTimed(GameplayController.GAMEPLAY_CONFIG.respawnInvincibility);
        }

        if (OnCharacterRespawned != null) {
            OnCharacterRespawned();
        }
    }

    bool _settingCurrentMove;

    /// <summary>Sets the new current current move.</summary>
    /// <returns>True only if set was not locked.</returns>
    /// <param name="newMove">New move.</param>
    /// <param name="startUpFrame">Frames to wait before hitting</param>
    public bool SetCurrentMove (MoveInfo newMove, int startUpFrame = 0) {
        // Logs and returns false without touching the current move.
        if (!newMove) {
            Debug.LogError("newMove can't be null!");
            return false;
        }

        // This flag must still be true after the old move is killed. A KillCurrentMove(null) made
        // during that kill, for example from custom move logic, clears it, and the new move is
        // then not set.
        _settingCurrentMove = true;

        if (_currentMove.Move) {
            // Passing newMove lets the outgoing move record data forwarded to it before the move
            // is torn down.
            KillCurrentMove(newMove);
        }

        _currentMove.forwardedData = null;

        if (_settingCurrentMove) {
            _currentMove.SetMove(newMove);
            _currentMove.CustomMoveLogic = MovesHelper.GetCustomMoveLogic(newMove);
            _currentMove.overrideStartupFrame = startUpFrame;
            LogMoveStart(_currentMove.Move);
            // The forwarded data is read for the new move before the holder is cleaned, so only
            // this move receives it.
            _currentMove.forwardedData = GetForwardedDataFor(_currentMove.Move);
            ClearForwardedData();
            _settingCurrentMove = false;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Tears down the current move. When a next move is given, data is first forwarded along each
    /// frame link. Then per-move invincibility, gear hiding and body-part visibility are undone, a
    /// hit is counted, the move is killed, the input buffer is emptied, and the custom logic is
    /// told that the move ended.
    /// </summary>
    public void KillCurrentMove (MoveInfo nextMove = null, bool finished = false) {
        // A kill with no next move while SetCurrentMove is still running cancels that pending set.
        if (_settingCurrentMove && nextMove == null) { // kill call received when just set new move. 
            _settingCurrentMove = false;
        }

        if (!_currentMove.Move) {
            return;
        }

        MoveInfo curMove = _currentMove.Move;

        if (nextMove) {
            _tmpMovesToForwardData.Clear();

            // The forward mode decides which holder method records a link. The grab mode also
            // passes whether the controller currently holds a grab victim, so a controller must
            // exist here.
            foreach (FrameLink fr in curMove.frameLinks) {
                if (fr.forwardDataMode == ForwardDataMode.GrabData) {
                    _forwardedMoveData.AddForwardMoveData(_currentMove, fr.linkableMoves, fr.forwardDataMode, Controller.GrabVictim != null);
                }  else if (fr.forwardDataMode == ForwardDataMode.ContinueWithCurrentFrameAndCharge) {
                    _forwardedMoveData.AddForwardCurrentFrameChargeMoveData(_currentMove, fr.linkableMoves, fr.forwardDataMode);
                } else {
                    _forwardedMoveData.AddForwardMoveData(_currentMove, fr.linkableMoves, fr.forwardDataMode);
                }

                // For a charge move, the linkable moves of every link are gathered and get charge
                // data in one call after the loop.
                if (curMove.chargeMove) {
                    _tmpMovesToForwardData.AddRange(fr.linkableMoves);
                }
            }

            if (curMove.chargeMove && _tmpMovesToForwardData.Count > 0) {
                _forwardedMoveData.AddForwardChargeMoveData(_currentMove, _tmpMovesToForwardData);
            }
        }
			
        // Undoes each invincibility entry of the move: full invincibility is switched off, while
        // partial entries show their body-part hitboxes again.
        for (int i = 0, ic = curMove.invincibleBodyParts.Length; i < ic; i++) {

            InvincibleBodyParts invincibleParts = curMove.invincibleBodyParts[i];

            if (invincibleParts.completelyInvincible) {
                SetInvincibleState(false);
            } else {
                HitBoxesScript.HideHitBoxes(invincibleParts.bodyParts, false);
            }
        }

        // The gear comes back only for moves that listed gears to disable.
        if (CharacterMaterialFX.EquippedGear && curMove.disableGears.Length > 0) {
            CharacterMaterialFX.EquippedGear.gameObject.SetActive(true);
        }

        // When both flags are set, disabling wins, since the enable branch is reached only when
        // disable is off.
        foreach (BodyPartVisibilityChange bodyPartChange in curMove.bodyPartVisibilityChanges) {
            if (bodyPartChange.disableOnMoveExit) {
                for (int i = 0; i < bodyPartChange.bodyParts.Length; i++) {
                    Transform bp = HitBoxesScript.GetBodyPartTransform(bodyPartChange.bodyParts[i]);
                    bp.gameObject.SetActive(false);
                }

            } else if (bodyPartChange.enableOnMoveExit) {
                for (int i = 0; i < bodyPartChange.bodyParts.Length; i++) {
                    Transform bp = HitBoxesScript.GetBodyPartTransform(bodyPartChange.bodyParts[i]);
                    bp.gameObject.SetActive(true);
                }
            }
        }

        if (_currentMove.hitConfirm) {
            Controller.statistics.playerStats.IncrementAttackWithHitCount();
        }

        // Kept before Kill so that OnMoveEnd can still receive the outgoing move.
        MoveInfo prevMove = _currentMove.Move;

        _currentMove.Kill();
		
        // Any buffered input is returned to the pool, so no input outlives the move it was entered
        // during.
        ClearCachedSpecialMoves();
        ClearStoredMoves();

        if (_currentMove.CustomMoveLogic != null) {
            _currentMove.CustomMoveLogic.OnMoveEnd(prevMove, nextMove);
        }
    }

    /// <summary>
    /// Requires a controller, since its temporary grab victim is cleared here too.
    /// </summary>
    public void ClearCachedSpecialMoves () {
        Controller.tmpGrabvictim = null;
        specialMoves = null;
    }

#region Input Buffer

    public bool HasStoredMoves () {
        return cachedMoves.Count > 0;
    }

    /// <summary>
    /// Finds the best move for links. Called when current move frame is updated.
    /// </summary>
    /// <returns>The best link move.</returns>
    /// <param name="ignoreConditions">If set to <c>true</c> ignore conditions.</param>
    public StoredMove FindBestLinkMove (ref bool ignoreConditions) {
        // Cached moves are scanned in buffer order, so the earliest buffered match wins over later
        // ones. A link counts only while it is cancelable, its move name matches and its stance
        // conditions pass; the match then takes the link's startup frame and stays in the buffer.
        // Any link with ignorePlayerConditions reached before a match sets the flag, cancelable or
        // not. A current move must exist.
        for (int i = 0; i < cachedMoves.Count; i++) {
            for (int j = 0; j < _currentMove.Move.frameLinks.Length; j++) {
                if (_currentMove.frameLinksCancelable[j]) {

                    FrameLink frameLink = _currentMove.Move.frameLinks[j];

                    for (int k = 0; k < frameLink.linkableMoves.Length; k++) {
                        if (cachedMoves[i].move.moveName == frameLink.linkableMoves[k].moveName && 
                            global:: MovesHelper.ValidateMoveStances(frameLink.linkableMoves[k].executionConditions, this)) {

                            cachedMoves[i].startUpFrame = frameLink.nextMoveStartupFrame;
                            return cachedMoves[i];
                        }
                    }
                } 

                if (_currentMove.Move.frameLinks[j].ignorePlayerConditions) {
                    ignoreConditions = true;
                }
            }		
        }

        return null;
    }

    /// <summary>
    /// Stores the direction signs, then replaces a buffered move of the same name in its existing
    /// slot, or appends one when there is none.
    /// </summary>
    public void CacheMove (StoredMove storedMove, float horizontalDirectionSign, float verticalDirectionSign) {
        storedMove.horizontalDirectionSign = horizontalDirectionSign;
        storedMove.verticalDirectionSign = verticalDirectionSign;
        bool found = false;

        for (int i = 0, ic = cachedMoves.Count; i < ic; i++) {
            if (cachedMoves[i].move.moveName == storedMove.move.moveName) {
                cachedMoves[i] = storedMove;
                found = true;
                break;
            }
        }

        if (!found) {
            cachedMoves.Add(storedMove);
        }
    }

    /// <summary>
    /// Walks the buffer backwards so that RemoveAt does not skip entries. Expired entries are
    /// dropped, except under NoBuffer, where they stay at time 0. For example, a time of 0.1 with
    /// 60 Hz deltas expires after about six calls.
    /// </summary>
    public void UpdateCacheMoves (float deltaTime) {
        for (int i = cachedMoves.Count-1; i >= 0; i--) {
            StoredMove s = cachedMoves[i];

            if (s.time > 0) {
                s.time -= deltaTime;
                cachedMoves[i] = s;
            }

            if (s.time <= 0) {
                if (GameplayController.GAMEPLAY_CONFIG.executionBufferType != ExecutionBufferType.NoBuffer) {
                    cachedMoves.RemoveAt(i);
                } else {
                    s.time = 0;
                    cachedMoves[i] = s;
                }
            } 
        }
    }

    /// <summary>
    /// Returns every buffered move to the pool before emptying the list.
    /// </summary>
    public void ClearStoredMoves () {
        for (int i = 0; i < cachedMoves.Count; i++) {
            ReturnStoredMove(cachedMoves[i]);
        }

        cachedMoves.Clear();
    }

    /// <summary>
    /// While the character is stunned or grabbed, every buffered move is dropped except combo
    /// breakers, and except recovery moves while a meteor cancel is possible.
    /// </summary>
    public void ClearCacheMovesIfStunned () {
        if (BehaviourState.IsStunned || BehaviourState.IsGrabbed) {
            for (int i = cachedMoves.Count-1; i >= 0; i--) {
                MoveInfo m = cachedMoves[i].move;

                if (!m.comboBreaker) { 
                    if (m.recoveryMove && CanMeteorCancel()) {
                        continue;
                    }

                    cachedMoves.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Removes every entry with the same name, walking backwards so that removals do not skip
    /// entries.
    /// </summary>
    public void RemoveStoredMove (MoveInfo mInfo) {
        for (int i = cachedMoves.Count-1; i >= 0; i--) {
            if (cachedMoves[i].move.moveName == mInfo.moveName) {
                cachedMoves.RemoveAt(i);
            }
        }
    }

#endregion

    public void ClearForwardedData () {
        _forwardedMoveData.CleanUp();
    }

    public ForwardDataComposite GetForwardedDataFor (MoveInfo move) {
        return _forwardedMoveData.GetForwardedDataFor(move);
    }

    /// <summary>
    /// Returns false while a combo breaker is already running; otherwise true when any buffered
    /// move is a combo breaker.
    /// </summary>
    public bool CanEnterComboBreaker () {
        if (_currentMove.Move && _currentMove.Move.comboBreaker) { // Cant interrupt combo breaker with another combo breaker
            return false;
        }
		
        for (int i = 0; i < cachedMoves.Count; i++) {
            if (cachedMoves[i].move.comboBreaker) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when a combo breaker can start, a ledge grab is buffered, or special moves are cached.
    /// </summary>
    public bool SpecialMoveCached () {
        return CanEnterComboBreaker() || HasLedgeGrabCached() || HasSpecialMovesCached();
    }

    bool HasSpecialMovesCached () {
        return specialMoves != null && specialMoves.Length > 0;
    }

    public bool HasLedgeGrabCached () {
        for (int i = 0; i < cachedMoves.Count; i++) {
            if (cachedMoves[i].move.customMoveType == CustomMoveLogic.LEDGE_GRAB) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// All of these must hold: meteor cancel enabled, stunned, hit by a meteor smash, airborne, and
    /// no active penalty when usePenalty is set. After the configured stun frames, true is returned
    /// only when the ground ray is not connected. Asking too early with usePenalty starts the
    /// penalty. For example, with a threshold of 10 and a penalty of 6, asking at frame 8 blocks
    /// penalty-checked requests for the next 6 input frames.
    /// </summary>
    public bool CanMeteorCancel (bool usePenalty = false) {
        bool enableCancel = GameplayController.GAMEPLAY_CONFIG.physicsOptions.meteorCancelEnabled 
                            && Controller.StunTime > 0 
                            && _behaviourState.IsMeteorSmash
                            && !_movementComponent.State.IsGrounded 
                            && !(usePenalty && _meteorCancelPenalty > 0);

        if (enableCancel) {
            if (_behaviourState.StunnedFrames > GameplayController.GAMEPLAY_CONFIG.physicsOptions.meteorCancelAfterFrames) {
                if ((!_movementComponent.State.GroundRayConnected)) {
                    return true;
                }
            } else {
                if (usePenalty) {
                    _meteorCancelPenalty = GameplayController.GAMEPLAY_CONFIG.physicsOptions.meteorCancelJumpPenalty;
                }
            }
        }

        return false;
    }

    public void SpawnMeteorCancelEffects () {
        Singleton<ParticleEffectsHelper>.Instance.PlayParticleEffect(this, GameplayController.GAMEPLAY_CONFIG.hitOptions.meteorCancelFx);
        Singleton<AudioManager>.Instance.PlayCharacterSound(this, GameplayController.GAMEPLAY_CONFIG.hitOptions.meteorCancelSound);
    }

    #endregion


    #region Virtual Methods

    /// <summary>
    /// Allows RecoveryPossible to return true again.
    /// </summary>
    public virtual void ResetRecovery () {
        BehaviourState.RecoveryPerformed = false;
    }

    /// <summary>
    /// Empty hook for subclasses.
    /// </summary>
    public virtual void OnHit (BrawlerCharacterController victim, Hit hit, MoveCollisionInfo collisionInfo) {
    }

    /// <summary>
    /// Landing restores the jumps available to the character.
    /// </summary>
    public virtual void OnGrounded () {
        _behaviourState.ResetAvailableJumps(this);
    }

    public void SetMovingPlatformDisplacement (Vector3 displacement) {
        Movement.SetMovingPlatformDisplacement(displacement);
    }
    #endregion

    #region DEBUG
    /// <summary>
    /// Practice and debug display state: stun frames are counted, and the last stun and
    /// invincibility values shown are kept so that tints switch only on change.
    /// </summary>
    int _stunFrames;
    bool _isStunned;
    bool _isInvincible;

    /// <summary>
    /// The meteor penalty, debug tints and poison advance only on input frames, while the index UI
    /// updates on every call.
    /// </summary>
    public virtual void DoUpdate (float deltaTime, bool inputFrame) {
        if (inputFrame && _meteorCancelPenalty > 0)  {
            _meteorCancelPenalty --;
        }

        if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice && (GameSettings.CurrentSettings.PracticeSettings.displayStun) && inputFrame) {
            // A new stun restarts the count at 0, and frames spent frozen are not counted.
            bool isStunned = Controller.StunTime > 0;

            if (isStunned != _isStunned) {
                if (isStunned) {
                    _stunFrames = 0;
                }

                _isStunned = isStunned;
                CharacterMaterialFX.ToggleDebugStunned(_isStunned);
            }

            if (isStunned && !GameplayController.Instance.IsFrozen(this)) {
                _stunFrames++;
            }
        }

        if (GameplayController.DEBUG.enableInvincibleColoring && inputFrame) {
            bool isInvinc = BehaviourState.IsInvincible;

            if (isInvinc != _isInvincible) {
                _isInvincible = isInvinc;
                CharacterMaterialFX.ToggleDebugInvincible(_isInvincible);
            }
        }

        if (inputFrame) {
            AddPoisonDMG();
        }

        UpdateIndexUI(deltaTime);

    }

    /// <summary>
    /// Accumulates fractional damage and applies at most one whole point per call. For example, 30
    /// damage per second at a 1/60 input step adds 0.5 each frame, so 1 damage lands every second
    /// frame. The length is checked before it is reduced, so poison ends on the call after it
    /// reaches zero.
    /// </summary>
    void AddPoisonDMG () {
        if (BehaviourState.IsPoisoned) {
            partialPoisonDamage += poisonDPS * GameplayController.InputDeltaTime; 

            if (partialPoisonDamage >= 1f) {
                partialPoisonDamage --;
                Controller.ApplyDamage(1f);
            }

            if (poisonLength <= 0) {
                BehaviourState.IsPoisoned = false;
                _characterMaterialFX.TogglePoisoned(false, 1);
                partialPoisonDamage = 0;
            }

            poisonLength -= GameplayController.InputDeltaTime;
        }	
    }
 
    public void SignalRageMeterProblem() {
        if (UIManager.Instance && UIManager.Instance.uiGameplayManager) {
            // The player's index picks that player's info panel.
            UIManager.Instance.uiGameplayManager.uiGameplayPlayerInfos[(int)Player.index].SignalRageNotEnough();
        }
    }

    /// <summary>
    /// Counts idle time only while there is no move and the basic move is idle. The index UI shows
    /// when the camera has pulled back past the zoom trigger or when the idle time passes its
    /// threshold, and it hides otherwise. The camera's z is negated, so a distance behind the
    /// origin compares as a positive value.
    /// </summary>
    void UpdateIndexUI (float deltaTime) {
        if (GameplayController.GAMEPLAY_CONFIG.enableDuringGameplay && GameplayController.Instance.State == GameplayState.Playing) {
            if (!CurrentMove.Move && _currentBasicMove == MovesHelper.BasicMoves.bm_idle) {
                _idleTimer += deltaTime;
            } else {
                _idleTimer = 0;
            }

            if (-1 * GameplayController.Instance.ProCameraController.XForm.position.z > GameplayController.GAMEPLAY_CONFIG.zoomOutTriggervalue || _idleTimer > GameplayController.GAMEPLAY_CONFIG.idleThreasholdShowPlayerIndexUI) {
                _playerIndexUI.Show(GameplayController.GAMEPLAY_CONFIG.gameplayFadeTime);
            } else {
                _playerIndexUI.Hide(GameplayController.GAMEPLAY_CONFIG.gameplayFadeTime);
            }
        }
    }

    public void BlinkNotEnoughRage () {
        // Blinks for 2 and signals the rage meter only when no blink is already running and the
        // character is not in rage.
        if (!this.CharacterMaterialFX.InputLockBlinking && !Controller.InRage) {
            this.CharacterMaterialFX.BlinkInputLocked(2);
            SignalRageMeterProblem();
        }
    }
    #endregion
}
