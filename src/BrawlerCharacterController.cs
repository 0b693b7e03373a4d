/*
 * Runs one possessed fighter frame by frame. It reads the sticks and buttons and turns them into
 * cached candidate moves, then picks and starts the best one. It applies that move's forces,
 * hurtbox tests and frame links, and handles ledge grabs, being hit, stun and knockouts. DoUpdate
 * drives all of it: on unfrozen input frames it samples the sticks, picks a target, caches input
 * moves, resolves a move, updates basic moves, executes move data and logic, checks ledges and
 * techs, and handles stun. A frozen character takes a shorter path that only lets a combo-breaker
 * move start and applies directional influence. Strikes on other characters are queued through the
 * victim's RegisterHit, while GetHit is where a received hit becomes knockback, damage, rage,
 * freeze frames, hurt animation and stun. Initialize must run before Possess because it allocates
 * the per-frame lists, which are cleared and refilled every input frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Abstract base. _input has to be assigned before Initialize, which calls _input.Initialize, and
/// Possess returns early until Initialize has set _initialized. Subclasses may override
/// ResolveMove, HandleGameplayInput, HandleInputOnFreeze, ResetMovement, Possess, UnPossess and the
/// two sprint handlers.
/// </summary>
public abstract class BrawlerCharacterController : RageDamageReceiver
{
   /// <summary>
   /// Raised in OnDestroy just before UnPossess and lowered again by Initialize; nothing else in
   /// this class writes it.
   /// </summary>
   protected bool _isDestroying;
   /// <summary>
   /// Backing store for Lives; write through the Lives setter so the statistics copy and
   /// OnLiveCountChanged stay in step.
   /// </summary>
   protected int _characterLives;
   /// <summary>
   /// Remaining stun in seconds. SetStunTime loads it as frames times InputDeltaTime and
   /// DecreaseStunTime subtracts one InputDeltaTime per call, so it can end slightly below zero.
   /// BehaviourState.IsStunned is not cleared when it reaches zero; ApplyStun, ReleaseStun or
   /// ResetCharacterFallout do that.
   /// </summary>
   protected float _stunTime;
   /// <summary>
   /// Set at the end of every hit that GetHit reacts to. JumpStart and HandleJumpInput require it
   /// before a jump may cut an airborne stun short once StunTime has run out.
   /// </summary>
   [NonSerialized] public bool _enableJumpOnStun;
   /// <summary>
   /// Character credited with the knockout in Fallout. GetHit sets it, to the projectile owner for
   /// projectile hits, and UpdateLastHitBy clears it.
   /// </summary>
   [NonSerialized] public BrawlerCharacter _lastOpponentHitBy;
   /// <summary>
   /// Shown as the killer in the knockout UI when _lastOpponentHitBy is null; GetHit resets it to
   /// null for every hit it accepts.
   /// </summary>
   [NonSerialized] public BrawlerCharacter lastNonCharacterHitOwner;
   /// <summary>
   /// Name of the striking character's current move at the moment of the hit, or null for
   /// projectile hits or when that character had no move; Fallout passes it to the knockout
   /// achievement check.
   /// </summary>
   [NonSerialized] public string     _lastHitMoveName;
   [NonSerialized] public bool       _lastHitWasProjectile;
   /// <summary>
   /// Target point for a pull toward a body part. GetHit recomputes it through CalculatePullIn when
   /// a character hits this one, and CheckCharacterHits sets it on the striking side when its hit
   /// names pullSelfIn parts.
   /// </summary>
   [NonSerialized] public PullIn     activePullIn;

   public string aiDebugger;
   public bool showDebugInfo;

   /// <summary>
   /// Backing field for lastUsedBlendingRule; assign through the property so the move snapshots are
   /// taken.
   /// </summary>
   private BlendingRule _lastUsedBlendingRule = null;

   /// <summary>
   /// Snapshots of the animation that was playing when lastUsedBlendingRule was last assigned.
   /// StartNewMove assigns the rule before PlayMove, so these describe the move being blended out
   /// of.
   /// </summary>
   [HideInInspector] public BasicMoveInfo lastBasicMoveState;
   [HideInInspector] public MoveInfo      lastMoveState;
   /// <summary>
   /// Created once in Initialize and changed in place by GetHit. CanLedgeGrab reads atTime, and
   /// UpdateStunAnimApexReached and ReleaseStun read knockbackMagnitude.
   /// </summary>
   public                   LastHitData   LastHitData { get; private set; }

   /// <summary>
   /// Created in Initialize. Lives, ApplyDamage, Fallout, ExecuteMoveLogic and GetHit write
   /// counters into its playerStats, and Fallout and GetHit also update the striking character's
   /// statistics.
   /// </summary>
   public PlayerStatistics statistics;
   protected bool _initialized = false;
   /// <summary>
   /// Buffered jump request. JumpStart sets it while a move blocks jumping, HandleJumpInput
   /// consumes or ages it, and moves starting or landing clear it.
   /// </summary>
   protected JumpCache jumpCache;
   protected BaseInput _input;
   private int lastSpeedChangeAtInputFrame = -1;
   /// <summary>
   /// GameplayFrame of the last taunt. Starting at -1 lets the first taunt through once
   /// GameplayFrame exceeds 119.
   /// </summary>
   private int lastEmojiAtInputFrame = -1;
   private bool firstHit;
   private AnimationClip currentHitAnimation;
   private bool shakeCamera;
   /// <summary>
   /// Damage summed by ComputeDamage over the current combo; ReleaseStun and ResetCharacterFallout
   /// zero it together with comboHits.
   /// </summary>
   private float comboDamage;
   private float potentialParry;
   /// <summary>
   /// Character touched by a GrabCheck hit but not yet held. GetFirstNonLinkMove promotes it to
   /// GrabVictim when one of the grab special moves matches; starting a move, entering a ledge grab
   /// or losing the ledge clears it.
   /// </summary>
   public BrawlerCharacter tmpGrabvictim;
   protected Hit           groundSlamHit;

   /// <summary>
   /// Raw stick values that SetupAxisCstickValues samples at the start of each input frame. The
   /// comparator, GetAxisValue, the direction signs and the movement code read these instead of
   /// polling the input again.
   /// </summary>
   private float _currentVerticalInput;
   private float _currentHorizontalInput;
   /// <summary>
   /// Horizontal magnitude after the dead zone, set in HandleGameplayInput; 0 means the stick is
   /// inside the dead zone.
   /// </summary>
   private float _currentHorizontalInputAbs;
   /// <summary>
   /// Change of the horizontal axis since the previous input frame, used by the joystick sprint
   /// timer.
   /// </summary>
   private float _horizontalInputDelta;
   /// <summary>
   /// Ordering used to sort Character.cachedMoves best-first in UpdateCachedMoves. It is built in
   /// Initialize because it calls the instance method GetAxisValue.
   /// </summary>
   private Comparison<StoredMove> storedMoveCompare;
   /// <summary>
   /// Recently received hits. StaleMoveCount reads them to raise rage intake when the same hit
   /// lands repeatedly, and CacheStaleHit keeps the queue at four entries at most.
   /// </summary>
   private Queue<Hit> staleMoveHits;
   /// <summary>
   /// Scratch list of one hit's active hurtboxes, refilled for each hit and each target tested.
   /// </summary>
   protected List<HurtBoxInstance> activeHurtboxesCurrent;
   /// <summary>
   /// Every hurtbox found active during this input frame, across all hits and targets. It is
   /// cleared at the top of an input frame and published to HitBoxesScript at the end of it.
   /// </summary>
   protected List<HurtBoxInstance> activeHurtboxesTotal;
   /// <summary>
   /// Hits queued by RegisterHit with this character as victim; this class only adds to the list.
   /// </summary>
   [NonSerialized] public List<RegisteredHit> registeredHits;
   /// <summary>
   /// Nearest other character in front, refreshed by GetBestOpponent on each unfrozen input frame;
   /// null when nobody is in front.
   /// </summary>
   protected BrawlerCharacter opponent;
   private const int MAX_STALE_MOVES_IN_QUEUE = 3;
   /// <summary>
   /// Fixed amount that GetHit passes to AddRageWhenTakingDamage for a hit from an
   /// IceFreezeProjectile, in place of the hit's damage.
   /// </summary>
   private const int RAGE_INTAKE_FOR_GETTING_FROZEN = 8;
   private const int INVINCIBILITY_REHIT_TIMER = 5;
   /// <summary>
   /// Input frames still to wait while holding down on a one-way platform before FallThrowPlatform
   /// is called. It is reloaded from physicsOptions.fallDelay whenever the drop-through condition
   /// breaks.
   /// </summary>
   private int fallDownCounter;
   /// <summary>
   /// Sprint timing window in seconds. HandleSprintKeyboard and HandleSprintJoystick use it in
   /// different ways, and HandleSprintInput preloads it when sprinting is not possible.
   /// </summary>
   private float _sprintReactionTime;
   /// <summary>
   /// True when the last released keyboard direction was Forward, false when it was Back.
   /// </summary>
   private bool _sprintRightSide;
   /// <summary>
   /// A turn requested while turning was blocked, replayed by HandleHorizontalInput once the turn
   /// animations allow it. _nextTurnDirection keeps the stick value that asked for it.
   /// </summary>
   private bool _nextTurn;
   private float _nextTurnDirection;
   /// <summary>
   /// GameplayFrame of the last armor feedback; GetHitWhenInvincible reads it to space out the
   /// particles.
   /// </summary>
   private long lastInvincibilityAtFrame = -1L;

   /// <summary>
   /// True while a buffered jump still has positive buffer time.
   /// </summary>
   public bool JumpMoveCached
   {
      get { return jumpCache.HasStoredJump; }
   }

   public                   List<RewiredInputReference> InputPresses            => inputPresses;
   public                   List<RewiredInputReference> InputDowns              => inputDowns;
   public                   BrawlerCharacter            Opponent                => opponent;
   public                   Hit                         LastHit                 => LastHitData.hit;
   /// <summary>
   /// Setting Lives raises OnLiveCountChanged even when the value is unchanged. The statistics copy
   /// is cast to byte, so it matches the real count only for values from 0 to 255.
   /// </summary>
   public                   int                         Lives
   {
      get => _characterLives;
      set
      {
         var lastlives = _characterLives;
         _characterLives = value;
         statistics.playerStats.lives = (byte) value;
         OnLiveCountChanged?.Invoke(this, _characterLives);
      }
   }
   /// <summary>
   /// The held grab victim if there is one, otherwise the character just touched by a GrabCheck
   /// hit.
   /// </summary>
   public                   BrawlerCharacter            PossibleGrabVictim      => GrabVictim ?? tmpGrabvictim;
   public                   BrawlerCharacter            GrabVictim { get; set; }
   public                   Vector3                     CustomTargetPoint { get; set; }
   public                   bool                        CustomTargetValid { get; set; }

   /// <summary>
   /// Possess raises OnPossess after the character is set up. UnPossess raises OnUnpossess after
   /// Character is cleared and before the character's own OnUnpossessed.
   /// </summary>
   public event Action<BrawlerCharacterController, BrawlerCharacter> OnPossess;
   public event Action<BrawlerCharacterController, BrawlerCharacter> OnUnpossess;
   public event Action<DamageReceiver, int> OnLiveCountChanged;

   /// <summary>
   /// Assigning a rule also records the basic move and the move of the animation playing now, when
   /// animation data exists.
   /// </summary>
   public BlendingRule lastUsedBlendingRule
   {
      get { return _lastUsedBlendingRule; }
      set
      {
         _lastUsedBlendingRule = value;
         if (Character.MecanimHelper.CurrentAnimationData != null)
         {
            lastBasicMoveState = Character.MecanimHelper.CurrentAnimationData.basicMove;
            lastMoveState = Character.MecanimHelper.CurrentAnimationData.move;
         }
      }
   }

   public  Player             Player                  => _player;
   /// <summary>
   /// Set only by Possess and UnPossess; DoUpdate does nothing while it is null.
   /// </summary>
   public  BrawlerCharacter   Character                { get; private set; }
   public  BaseInput          Input                    => _input;

   /// <summary>
   /// Reusable buffer that CacheMoveCombination clears and MovesHelper.GetMove fills; its starting
   /// capacity of 20 avoids allocation each frame.
   /// </summary>
   private List<StoredMove>   storedMoves              = new List<StoredMove>(20);
   public  float              CurrentHorizontalInput   => _currentHorizontalInput;
   public  float              CurrentVerticalInput     => _currentVerticalInput;
   /// <summary>
   /// Digital C-stick readings, each -1, 0 or 1: forward minus back, and up minus down.
   /// </summary>
   public  float              CurrentCstickHorizontalDigital { get; set;}
   public  float              CurrentCstickVerticalDigital { get; set; }
   /// <summary>
   /// Hits counted by ComputeDamage since the last stun release; ValidateHit rejects further hits
   /// once it reaches comboOptions.maxCombo.
   /// </summary>
   public  int                comboHits                { get; protected set; }
   public  float              StunTime                 => _stunTime;


   /// <summary>
   /// Raised at the end of GetHit with this character as victim and either the striking character
   /// or the projectile owner as dealer.
   /// </summary>
   public event GetHitDelegate OnHit;
   /// <summary>
   /// Raised by GetHitWhenInvincible only when the armor feedback actually plays.
   /// </summary>
   public event Action OnHitWhileInvincible;


    /// <summary>
    /// UnPossess runs before the input component is destroyed, so unpossess handlers still find a
    /// complete controller.
    /// </summary>
    protected virtual void OnDestroy()
    {
       _isDestroying = true;
       UnPossess();
       Destroy(_input);
    }

   /// <summary>
   /// Per-frame driver; isInputFrame marks the frames that carry input. Most gameplay work happens
   /// only on input frames. Other frames only advance a custom move's UpdateEveryFrame and the
   /// camera cinematic. A disabled character only takes part in the shared-stock prompt.
   /// </summary>
   public override void DoUpdate(bool isInputFrame, float deltaTime)
   {
      base.DoUpdate(isInputFrame, deltaTime);
      if (Character)
      {

         if (isInputFrame)
         {
            // Hurtboxes gathered during the previous input frame are dropped here.
            // CheckCharacterHits refills the list during ExecuteMoveLogic, and it is published at
            // the end of the input frame.
            activeHurtboxesTotal.Clear();
         }
         // When Character.enabled is false, all movement and move logic is skipped and only the
         // shared-stock branch below runs.
         if (Character.enabled)
         {
            if (InRage)
            {
               // Rage is divided by 100 to give the material a fraction; for example, 40 rage
               // drives the enraged effect at 0.4.
               Character.CharacterMaterialFX.SetEnragedTimePercent(_characterRage / 100f);
            }
            if (isInputFrame)
            {
               // Fallout triggers are tested only on input frames. Touching any one calls Fallout
               // and returns at once, so the rest of the frame is skipped, including the hurtbox
               // publish.
               for (int i = 0, iMax = ManagerBase<LevelSetup>.Instance.falloutTriggers.Length; i < iMax; i++)
               {
                  if (ManagerBase<LevelSetup>.Instance.falloutTriggers[i].TestCharacterCollider(Character))
                  {
                     Fallout();
                     return;
                  }
               }
            }
            // Frozen path: the character still reads the sticks and buttons for shake, directional
            // influence, taunts and techs, but only a combo-breaker move may start.
            if (GameplayController.Instance.IsFrozen(Character, false))
            {
               if (isInputFrame)
               {
                  SetupAxisCstickValues();
                  FreezeShakeCharacter();
                  // Cached moves are filtered: the last combo-breaker entry in list order is kept,
                  // and non-breaker entries go back through ReturnStoredMove before the list is
                  // cleared.
                  StoredMove comboBreakerMove = null;
                  for (int i = 0, iMax = Character.cachedMoves.Count; i < iMax; i++)
                  {
                     if (Character.cachedMoves[i].move.comboBreaker)
                     {
                        comboBreakerMove = Character.cachedMoves[i];
                     }
                     else
                     {
                        Character.ReturnStoredMove(Character.cachedMoves[i]);
                     }
                  }
                  Character.cachedMoves.Clear();
                  // Input read during the freeze is cached after the clear, so those moves stay in
                  // cachedMoves. The saved combo breaker is appended behind them, and
                  // storedMoveCompare sorts COMBO_BREAKER moves to the front inside ResolveMove.
                  HandleInputOnFreeze();
                  // When a combo breaker was buffered, the same resolve and execute steps as the
                  // unfrozen path run so it can start during the freeze. CurrentMove.Move is
                  // checked again between steps because ResolveMove and ExecuteMoveLogic can end
                  // or replace the move.
                  if (comboBreakerMove != null && comboBreakerMove.move != null)
                  {
                     Character.cachedMoves.Add(comboBreakerMove);
                     ResolveMove();
                     Character.MecanimHelper.CheckReplayCurrentBasicMove();
                     if (Character.CurrentMove.Move)
                     {
                        ExecuteMoveData(Character.CurrentMove);
                     }
                     if (Character.CurrentMove.Move)
                     {
                        ExecuteMoveLogic(Character.CurrentMove);
                     }
                     if (Character.CurrentMove.Move && Character.CurrentMove.CustomMoveLogic != null)
                     {
                        Character.CurrentMove.CustomMoveLogic.AfterMoveUpdate(Character.CurrentMove);
                     }

                     Character.MecanimHelper.CheckBasicMoveFinished();
                     Character.CastAnimationEffects();

                     if (Character.CurrentMove.Move && Character.CurrentMove.CustomMoveLogic != null)
                     {
                        Character.CurrentMove.CustomMoveLogic.UpdateEveryFrame(Character.CurrentMove, true);
                     }
                  }
                  // Movement input is still applied while frozen, after any combo breaker has
                  // started.
                  Character.Movement.DoInputUpdate();
               }
               else
               {
                  // Between input frames, a frozen character only advances the per-frame logic of
                  // a running combo-breaker move.
                  if (Character.CurrentMove.Move && Character.CurrentMove.Move.comboBreaker && Character.CurrentMove.CustomMoveLogic != null)
                  {
                     Character.CurrentMove.CustomMoveLogic.UpdateEveryFrame(Character.CurrentMove, false);
                  }
               }
            }
            else
            {
               // Unfrozen path. The order matters: stick sampling, target choice and input caching
               // come before ResolveMove picks a move from the cache, and ExecuteMoveData plays
               // the move's animation before ExecuteMoveLogic applies its forces and hits.
               if (isInputFrame)
               {
                  SetupAxisCstickValues();
                  opponent = GetBestOpponent();
                 

                  // With lockMovements set, no new moves are cached from input, yet ResolveMove
                  // below can still start moves already in the cache.
                  if (!GameplayController.GAMEPLAY_CONFIG.lockMovements)
                  {
                     // Orientation is written into the input references before CacheFromInput,
                     // because move matching reads their engineRelatedButton values.
                     CalculateOrientationAndAxis();
                     CacheFromInput(_input.HorizontalAxis, _input.VerticalAxis);
                  }
                  ResolveMove();
                  Character.MecanimHelper.CheckReplayCurrentBasicMove();
                  // HandleGameplayInput runs after ResolveMove, so a jump or turn pressed this
                  // frame sees whether a move has just started.
                  HandleGameplayInput();
                  PlayBasicMoves();

                  if (Character.CurrentMove.Move)
                  {
                     ExecuteMoveData(Character.CurrentMove);
                  }
                  if (Character.CurrentMove.Move)
                  {
                     ExecuteMoveLogic(Character.CurrentMove);
                  }
                  Character.Movement.DoInputUpdate();
                  // Ledge grabs and techs wait until the post-freeze delay is over.
                  if (GameplayController.Instance.InFrozenDelay(Character) == false)
                  {
                     CheckLedgeGrab();
                     CheckTeching();
                  }

                  if (Character.CurrentMove.Move && Character.CurrentMove.CustomMoveLogic != null)
                  {
                     Character.CurrentMove.CustomMoveLogic.AfterMoveUpdate(Character.CurrentMove);
                  }

                  Character.MecanimHelper.CheckBasicMoveFinished();
                  // Dead characters keep IsStunned; ApplyStun is not given the chance to release
                  // it.
                  if (Character.BehaviourState.IsStunned && !Character.BehaviourState.IsDead)
                  {
                     ApplyStun();
                  }
                  Character.CastAnimationEffects();
                  // Recorded after ApplyStun, so it reflects the stun state the frame ends with.
                  Character.BehaviourState.WasStunnedLastFrame    = Character.BehaviourState.IsStunned;

                  UpdateLastHitBy();

               }

               // Custom move logic ticks on every frame; isInputFrame tells it whether the
               // input-frame work ran.
               if (Character.CurrentMove.Move && Character.CurrentMove.CustomMoveLogic != null)
               {
                  Character.CurrentMove.CustomMoveLogic.UpdateEveryFrame(Character.CurrentMove, isInputFrame);
               }

               // Camera cinematics advance by frame time rather than by input steps.
               UpdateCurrentCinematix(deltaTime);

            }
            if (isInputFrame)
            {
               // The list object itself is handed over, so HitBoxesScript sees it cleared and
               // refilled on the next input frame.
               Character.HitBoxesScript.activeHurtBoxes = activeHurtboxesTotal;
            }
         }
         else
         {

            // Only a human-controlled character with no lives left, in a team game with shared
            // stocks in Stock or TimedStock mode, gets the prompt to take a life from a teammate.
            if (isInputFrame && Player.PlayerSetup.ControlledBy != CharacterControllerType.AI)
            {
               if (Lives == 0 && Singleton<MenuSelections>.Instance.Teams && Singleton<MenuSelections>.Instance.SharedStocks)
               {
                  if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Stock || Singleton<MenuSelections>.Instance.GameMode == GameMode.TimedStock)
                  {
                     HandleSharedStockInput();
                  }
               }
            }

         }

      }


   }

   /// <summary>
   /// Samples both sticks once per input frame into the cached fields; the C-stick is read as four
   /// buttons. Convert.ToInt16 turns each button state into 0 or 1, so forward alone gives 1, back
   /// alone -1, and both or neither 0.
   /// </summary>
   private void SetupAxisCstickValues()
   {
        _currentHorizontalInput                 = Input.GetAxisRaw(_input.HorizontalAxis);
        _currentVerticalInput                   = Input.GetAxisRaw(_input.VerticalAxis);
        CurrentCstickHorizontalDigital          = Convert.ToInt16(Input.GetButton(Input.CstickForward)) - Convert.ToInt16(Input.GetButton(Input.CstickBack));
        CurrentCstickVerticalDigital            = Convert.ToInt16(Input.GetButton(Input.CstickUp)) - Convert.ToInt16(Input.GetButton(Input.CstickDown));
        
   }

   /// <summary>
   /// While this character is frozen as a hit victim with stun left, the body is placed at a random
   /// offset from Movement.CurrentPosition on each input frame. The offset is applied to the
   /// simulated position and not to the last shaken one, so shakes do not build up.
   /// </summary>
   private void FreezeShakeCharacter()
   {
      Character.CharacterMaterialFX.ToggleMotionBlur(false);
      FrameFreezeData freezeData = GameplayController.Instance.GetFreezeData(this.Character);
      if (_stunTime > 0 && freezeData.IsVictim)
      {
         // Non-Normal hits, such as electric ones, use the separate electric shake range.
         float max = LastHitData.hit.hitTypeDetail == HitTypeDetail.Normal
            ? GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeShakeMax
            : GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeShakeElectricMax;
         float min = LastHitData.hit.hitTypeDetail == HitTypeDetail.Normal
            ? GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeShakeMin
            : GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeShakeElectricMin;
         // For a random value r the length is min + (max - min) × r; with min 0.05, max 0.15 and r
         // 0.5 this gives 0.1.
         float magnitude = min + (max - min) * GameplayController.Instance.Randoms.GetGenericRandom();
         // A second random value, scaled to 0 to 360 degrees, rotates Vector3.right about Z to
         // pick the shake direction in the screen plane.
         float angle = Mathf.Lerp(0, 360, GameplayController.Instance.Randoms.GetGenericRandom());
         Vector3 offset = Quaternion.Euler(new Vector3(0, 0, angle)) * Vector3.right;
         Vector3 shakeOffset = offset * (float) magnitude;
         Character.charRoot.position = Character.Movement.CurrentPosition + shakeOffset;
      }
   }

   /// <summary>
   /// Credit for a knockout expires once the character is on the ground and out of stun, so a later
   /// self fall counts as a fall rather than a kill.
   /// </summary>
   private void UpdateLastHitBy()
   {
      if (Character.Movement.State.IsGrounded && !Character.BehaviourState.IsStunned)
      {
         _lastOpponentHitBy = null;
      }
   }

   /// <summary>
   /// Statistics store the damage rounded to a whole number before the base class applies the exact
   /// value.
   /// </summary>
   public override void ApplyDamage(float damage)
   {
      statistics.playerStats.AddDamage(Mathf.RoundToInt(damage));

      base.ApplyDamage(damage);
   }

   /// <summary>
   /// The enraged material effect switches on only when the base class accepts the rage entry.
   /// </summary>
   public override bool TryToEnterRage()
   {
      bool rageEntered = base.TryToEnterRage();
      if (rageEntered)
      {
         Character.CharacterMaterialFX.ToggleEnraged(true);
      }

      return rageEntered;
   }

   /// <summary>
   /// The material is reset only while a character is attached and enabled.
   /// </summary>
   public override void ExitRage()
   {
      base.ExitRage();

      if (Character && Character.enabled)
      {
         Character.CharacterMaterialFX.ToggleEnraged(false);
      }
   }

   /// <summary>
   /// Knockout handling. The steps run in this order: PreFallout, the optional blast effect, the
   /// character's own fallout, rumble, statistics, achievements, the kill UI, and the base class
   /// last.
   /// </summary>
   public override void Fallout(bool showFalloutEffect = true)
   {

      PreFallout();
      if (showFalloutEffect)
      {
         GameplayController.Instance.SpawnFalloutEffects(Character);
      }
      Character.Fallout();
      // Rumble fires only when no replay exists or the replay is recording, so watching a replay
      // does not vibrate controllers.
      if (GameplayController.Instance.MatchReplay == null || GameplayController.Instance.MatchReplay.IsRecording)
      {
         Input.VibrateController(0, GameplayController.GAMEPLAY_CONFIG.rumbleOptions.falloutRumbleFoce,
            GameplayController.GAMEPLAY_CONFIG.rumbleOptions.falloutRumbeLength);
      }
      // A recorded striker gets the kill; without one the knockout counts as a self fall. The
      // death counter rises either way.
      if (_lastOpponentHitBy != null)
      {
         _lastOpponentHitBy.Controller.statistics.IncrementKillCount(_lastOpponentHitBy.Player.index);
      }
      else
      {
         statistics.playerStats.IncrementFallCount();
      }
      statistics.playerStats.IncrementDeadCount();
      AchievementsManager.CheckKOMovesAchievements(Character, _lastOpponentHitBy, _lastHitMoveName);

      // The kill banner uses lastNonCharacterHitOwner when no striking character is on record. It
      // is not shown once gameplay has ended or while a replay is being skipped.
      if (!GameModeHandler.Instance.GameplayEnded && !GameplayController.IsSkippingReplay)
      {
         BaseMenuController<InGameMenuController>.Instance.ShowKillInfoUI(_lastOpponentHitBy == null ? lastNonCharacterHitOwner : _lastOpponentHitBy, this.Character);
      }

      base.Fallout();

   }

   /// <summary>
   /// Debug aid: with debugAI300Damage on, AI characters restart at 300 damage instead of 0. This
   /// applies in every mode, or only during an arcade session when debugAIDebugOnlyArcade is set.
   /// </summary>
   public override void ResetDamagePercent()
   {
      base.ResetDamagePercent();

      if (this.Player.PlayerSetup.ControlledBy == CharacterControllerType.AI
          && GameplayController.DEBUG.debugAI300Damage)
      {
         if (ArcadeModeManager.PlayingArcadeModeInThisSession || !GameplayController.DEBUG.debugAIDebugOnlyArcade)
         {
            Damage = 300;
         }
      }

   }

   /// <summary>
   /// Does nothing before Initialize or for a null character. The behaviour state is reset and
   /// local stick values cleared before OnPossessed and OnPossess are told about the new character.
   /// </summary>
   public virtual void Possess(BrawlerCharacter character)
   {
      if (!_initialized || character == null)
      {
         return;
      }

      Character = character;

      character.CheckCorrectOrientation();


      Character.BehaviourState.Reset(character);
      ResetMovement();
      CustomTargetPoint = character.XFrom.position;
      character.OnPossessed(this);
      OnPossess?.Invoke(this, character);
   }

   /// <summary>
   /// Character is cleared before the move is killed and the events fire, so handlers see this
   /// controller without a character. With nothing possessed, the call only sets Character to null.
   /// </summary>
   public virtual void UnPossess()
   {
      var brawlerCharacter = Character;
      Character = null;
      if (brawlerCharacter)
      {
         brawlerCharacter.KillCurrentMove(null,false);
         OnUnpossess?.Invoke(this, brawlerCharacter);
         brawlerCharacter.OnUnpossessed();
      }
   }

   public void SetScore(int gScore)
   {
      statistics.playerStats.SetScore(gScore);
   }

   /// <summary>
   /// Cinematic camera state: the spawned animation object, the camera movement being played, its
   /// elapsed time, and which cameraMovements indices of the current move have already started.
   /// </summary>
   private CameraAnimation cameraAnimObj;
   private CameraMovement currentCinematix;
   private float cinematixTime;
   private bool cinematicCasted;
   private readonly List<int> castedCinematixIndices = new List<int>();
   /// <summary>
   /// The camera is sampled at the elapsed time before that time advances, so the first sample is
   /// at 0. Once elapsed time reaches the movement's duration, the cinematic ends and the camera is
   /// released.
   /// </summary>
   private void UpdateCurrentCinematix(float deltaTime)
   {
      if (currentCinematix != null)
      {
         cameraAnimObj.UpdateCamera(cinematixTime);
         cinematixTime += deltaTime;
         if (cinematixTime >= currentCinematix.duration)
         {
            currentCinematix = null;
            ReleaseCam();

         }

      }
   }

   /// <summary>
   /// Only the controller registered as owner with ProCameraController releases the animation, so a
   /// cinematic started by another character is left alone.
   /// </summary>
   private void ReleaseCam()
   {
      if (GameplayController.Instance.ProCameraController.GetCameraOwner() != this)
      {
         return;
      }

         if (cameraAnimObj != null)
         {
            cameraAnimObj.ReleaseSelfDestruct();
            cameraAnimObj = null;
         }

      


   }

   /// <summary>
   /// Called by Possess; subclasses can extend it to clear their own movement state.
   /// </summary>
   protected virtual void ResetMovement()
   {
      _currentHorizontalInput = 0f;
      _currentVerticalInput = 0f;
   }

   /// <summary>
   /// A second call only logs a warning and returns. The lists are created with fixed starting
   /// capacities, so the per-frame clears and refills seldom reallocate.
   /// </summary>
   public override void Initialize(Player p)
   {
      if (_initialized)
      {
         Debug.LogWarning("BrawlerCharacterController already initialized!", this);
         return;
      }

      _isDestroying = false;
      base.Initialize(p);
      LastHitData  = new LastHitData();
      _characterDamage = 0;
      statistics = new PlayerStatistics();
      jumpCache = new JumpCache();
      _input.Initialize(_player, NordevexInputCategory.Character);

      _initialized = true;

      activeHurtboxesTotal     = new List<HurtBoxInstance>(20);
      activeHurtboxesCurrent   = new List<HurtBoxInstance>(20);
      registeredHits           = new List<RegisteredHit>(10);
      staleMoveHits            = new Queue<Hit>(1);
      inputPresses             = new List<RewiredInputReference>(20);
      inputDowns               = new List<RewiredInputReference>(20);
      inputReleases            = new List<RewiredInputReference>(20);
      inputDownCombinations    = new List<RewiredInputReference>(20);
      inputPressCombinations   = new List<RewiredInputReference>(20);
      inputReleaseCombinations = new List<RewiredInputReference>(20);

      // Sort order for cached moves: a negative result puts a before b. The criteria are tried in
      // order and the first one that separates the two moves decides. They are: COMBO_BREAKER,
      // ENTER_RAGE or WAVE_DASH custom moves, smash inputs, dash inputs, longer button sequences,
      // stronger stick deflection toward the move, the axis-type and rage-cost tie breaks, stored
      // move type, link type, and finally having any custom move type.
      storedMoveCompare = delegate(StoredMove a, StoredMove b)
      {
         // This decides only when exactly one of the two is a priority custom type; when both or
         // neither are, the next criterion is tried.
         if ((a.move.customMoveType == CustomMoveLogic.COMBO_BREAKER ||
              a.move.customMoveType == CustomMoveLogic.ENTER_RAGE ||
              a.move.customMoveType == CustomMoveLogic.WAVE_DASH) && 
             (b.move.customMoveType != CustomMoveLogic.COMBO_BREAKER && b.move.customMoveType != CustomMoveLogic.ENTER_RAGE && b.move.customMoveType != CustomMoveLogic.WAVE_DASH))
         {
            return -1;
         }

         if ((b.move.customMoveType == CustomMoveLogic.COMBO_BREAKER ||
              b.move.customMoveType == CustomMoveLogic.ENTER_RAGE ||
              b.move.customMoveType == CustomMoveLogic.WAVE_DASH) && (a.move.customMoveType != CustomMoveLogic.COMBO_BREAKER && a.move.customMoveType != CustomMoveLogic.ENTER_RAGE && a.move.customMoveType != CustomMoveLogic.WAVE_DASH))
         {
            return 1;
         }
         // Compares the input that actually triggered each stored move. A move without inputs
         // skips this test and the sequence-length tests.
         if (a.move.inputs.Length>0 && b.move.inputs.Length > 0 && a.move.inputs[a.triggeredInputIndex].smashInput && !b.move.inputs[b.triggeredInputIndex].smashInput)
         {
            return -1;
         }

         if (a.move.inputs.Length > 0 && b.move.inputs.Length > 0 && b.move.inputs[b.triggeredInputIndex].smashInput && !a.move.inputs[a.triggeredInputIndex].smashInput)
         {
            return 1;
         }

         if (a.move.dashInput && !b.move.dashInput)
         {
            return -1;
         }

         if (b.move.dashInput && !a.move.dashInput)
         {
            return 1;
         }

         // A longer button sequence wins; for example, a two-button input beats a single button
         // even when both matched.
         if (a.move.inputs.Length>0 && b.move.inputs.Length>0 && a.move.inputs[a.triggeredInputIndex].buttonExecution.Length>b.move.inputs[b.triggeredInputIndex].buttonExecution.Length)
         {
            
            return -1;
         }

         if (a.move.inputs.Length>0 && b.move.inputs.Length>0 && a.move.inputs[a.triggeredInputIndex].buttonExecution.Length<b.move.inputs[b.triggeredInputIndex].buttonExecution.Length)
         {
               
            return 1;
         }

         
         // Axis values come from the current stick. The move the stick is pushed harder toward
         // wins; for example, 0.9 on its axis beats 0.4.
         float aAxisValue, bAxisValue;
         InputType aAxisInputType, bAxisInputType;
         this.GetAxisValue(a, out aAxisInputType, out aAxisValue);
         this.GetAxisValue(b, out bAxisInputType, out bAxisValue);

         float aAxisValueAbs = Mathf.Abs(aAxisValue);
         float bAxisValueAbs = Mathf.Abs(bAxisValue);
         
         if (aAxisValueAbs > bAxisValueAbs)
         {
            return -1;
         }
         else if (bAxisValueAbs > aAxisValueAbs)
         {
            return 1;
         }
         
         // Reached only when the deflections are equal. When both moves are axis moves of the same
         // type, or both are pure button moves, a move that costs rage wins.
         if ((aAxisInputType != InputType.Button && bAxisInputType != InputType.Button) || (aAxisInputType == InputType.Button && bAxisInputType == InputType.Button))
         {
            if (aAxisInputType == bAxisInputType)
            {
               if (a.move.specialAttackCostsRage && !b.move.specialAttackCostsRage)
               {
                  return -1;
               }

               if (b.move.specialAttackCostsRage && !a.move.specialAttackCostsRage)
               {
                  return 1;
               }
            }
            else
            {
               // A horizontal and a vertical axis move with the same non-zero deflection: the
               // vertical one wins.
               if (aAxisValueAbs > 0 && bAxisValueAbs > 0)
               {
                  if (aAxisInputType == InputType.VerticalAxis)
                  {
                     return -1;
                  }
                  return 1;
               }
            }
         }

         // Frame-link auto executions sort behind every other stored type.
         if (a.storedMoveType == StoredMove.StoredMoveType.FrameLinkAutoExecution && b.storedMoveType != StoredMove.StoredMoveType.FrameLinkAutoExecution)
         {
            return 1;
         }
         if (b.storedMoveType == StoredMove.StoredMoveType.FrameLinkAutoExecution && a.storedMoveType != StoredMove.StoredMoveType.FrameLinkAutoExecution)
         {
            return -1;
         }

         // A move stored through a frame link beats one stored without.
         if (a.storedMoveType == StoredMove.StoredMoveType.FrameLink && b.storedMoveType == StoredMove.StoredMoveType.NoFrameLink)
         {
            return -1;
         }

         if (b.storedMoveType == StoredMove.StoredMoveType.FrameLink && a.storedMoveType == StoredMove.StoredMoveType.NoFrameLink)
         {
            return 1;
         }

         // Within the same stored type, a link with conditions beats a NoConditions link, and
         // after that a move with a custom move type beats one without.
         if (b.storedMoveType == a.storedMoveType)
         {
            if (a.linktype != LinkType.NoConditions && b.linktype == LinkType.NoConditions)
            {
               return -1;
            }

            if (a.linktype == LinkType.NoConditions && b.linktype != LinkType.NoConditions)
            {
               return 1;
            }

            if (string.IsNullOrEmpty(a.move.customMoveType)==false && string.IsNullOrEmpty(b.move.customMoveType))
            {

               return -1;
            }

            if (string.IsNullOrEmpty(a.move.customMoveType) && string.IsNullOrEmpty(b.move.customMoveType) == false)
            {
               return 1;
            }

         }

         
         // Equal on every criterion.
         return 0;
      };
   }

   /// <summary>
   /// Reports which axis the triggered input uses and how far the stick is pushed in that move's
   /// direction; axisValue stays 0 when the stick points the other way. With several direction
   /// buttons, the last one listed sets inputType, and axisValue keeps the reading of the last one
   /// that matched.
   /// </summary>
   private void GetAxisValue(StoredMove a, out InputType inputType, out float axisValue)
   {
      inputType = InputType.Button;
      axisValue = 0f;
      if (a.move.inputs.Length>0)
      {
         MoveInput input = a.move.inputs[a.triggeredInputIndex];
         for (int aa = 0, iterationsMax = input.buttonExecution.Length; aa < iterationsMax; aa++)
         {
            InputButton inputButton = input.buttonExecution[aa];
            switch (inputButton)
            {
               case InputButton.Forward:
                  inputType = InputType.HorizontalAxis;
                  // Forward is relative to facing. With DirectionSign 1 a stick at 0.8 gives 0.8.
                  // Facing left, the same stick counts only when the input is bidirectional.
                  if (_currentHorizontalInput * Character.DirectionSign > 0 || (input.useBidirectionalAxes && _currentHorizontalInput!=0)       )
                  {
                     axisValue = _currentHorizontalInput;
                  }
                  break;
               case InputButton.Back:
                  inputType = InputType.HorizontalAxis;
                  // Back keeps the signed value; the comparator uses its magnitude.
                  if (_currentHorizontalInput * Character.DirectionSign < 0)
                  {
                     axisValue = _currentHorizontalInput;
                  }
                  break;


               case InputButton.Up:
                  inputType = InputType.VerticalAxis;
                  if (_currentVerticalInput > 0)
                  {
                     axisValue = _currentVerticalInput;
                  }
                  break;


               case InputButton.Down:
                  inputType = InputType.VerticalAxis;
                  if (_currentVerticalInput < 0)
                  {
                     axisValue = _currentVerticalInput;
                  }
                  break;

               
            }
         }
      }
   }


   /// <summary>
   /// Starts locomotion when the character is already moving and the stick is out of its dead zone,
   /// then ticks whichever basic move is playing. It falls back to Idle when no basic move is set,
   /// or when the edge-balance pose no longer stands on an edge. _currentHorizontalInputAbs comes
   /// from HandleGameplayInput, which DoUpdate runs just before this.
   /// </summary>
   public void PlayBasicMoves()
   {
      bool tmpBool = true;
      float horizontalRawCurrent = Mathf.Abs(Character.Movement.HorizontalMovement);
      if (horizontalRawCurrent>0.1f && this._currentHorizontalInputAbs>0)
      {
         // With a joystick, locomotion does not start while vertical input is at or below
         // joystickDownLockThreshold; keyboard input has no such lock.
         if (!Player.PlayerSetup.IsUsingJoystick() || _currentVerticalInput > GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickDownLockThreshold)
         {
            // Locomotion may replace Idle, or the lack of a basic move, at any time. Otherwise it
            // waits until stand-up, reverse stand-up, turn or sprint break has passed its FAF.
            if (!((Character.CurrentBasicMove != null) && (Character.CurrentBasicMove != Character.IdleBasicMove)) ||
                 Character.MovesHelper.IsFAFPassed(Character.MovesHelper.BasicMoves.bm_standUpReverse) == tmpBool ||
                 Character.MovesHelper.IsFAFPassed(Character.MovesHelper.BasicMoves.bm_standUp) == tmpBool ||
                 Character.MovesHelper.IsFAFPassed(Character.MovesHelper.BasicMoves.bm_turn) == tmpBool ||
                 Character.MovesHelper.IsFAFPassed(Character.MovesHelper.BasicMoves.bm_sprintBreak) == tmpBool)
            {
               if (!Character.BehaviourState.IsStunned && !Character.BehaviourState.IsSprinting)
               {
                  Character.MovesHelper.Locomotion_Start();
               }
            }
         }

      }
      // Each basic move has its own per-frame update; StandUp and any reference not listed get no
      // update here.
      if (Character.CurrentBasicMove != null)
      {
         switch (Character.CurrentBasicMove.reference)
         {
            case BasicMoveReference.StandUp:
               break;
            case BasicMoveReference.Idle:
               Character.MovesHelper.Idle_Update();
               break;
            case BasicMoveReference.Locomotion:
               Character.MovesHelper.Locomotion_Update();
               break;
            case BasicMoveReference.SprintStart:
               Character.MovesHelper.SprintStart_Update();
               break;
            case BasicMoveReference.Sprint:
               Character.MovesHelper.Sprint_Update();
               break;
            case BasicMoveReference.SprintBreak:
               Character.MovesHelper.SprintBreak_Update();
               break;
            case BasicMoveReference.Turn:
               Character.MovesHelper.Turn_Update();
               break;
            case BasicMoveReference.TurnSprint:
               Character.MovesHelper.TurnSprint_Update();
               break;
            case BasicMoveReference.TakeOff:
               Character.MovesHelper.TakeOff_Update();
               break;
            case BasicMoveReference.JumpUp:
               Character.MovesHelper.JumpUp_Update();
               break;
            case BasicMoveReference.JumpFall:
               Character.MovesHelper.JumpFall_Update();
               break;
            case BasicMoveReference.JumpDoubleUp:
               Character.MovesHelper.JumpDoubleUp_Update();
               break;
            case BasicMoveReference.JumpDoubleFall:
               Character.MovesHelper.JumpDoubleFall_Update();
               break;
            case BasicMoveReference.HurtKnockbackLauncher:
               Character.MovesHelper.HurtKnockbackLauncher_Update();
               break;
            case BasicMoveReference.HurtKnockbackDownFaceBounce:
               Character.MovesHelper.HurtKnockbackFly_Update();
               break;
            case BasicMoveReference.HurtKnockbackLauncherLoop:
               Character.MovesHelper.HurtKnockbackLauncherLoop_Update();
               break;
            case BasicMoveReference.HurtKnockbackDownFaceBounceLoop:
               Character.MovesHelper.HurtKnockbackDownFaceBounceLoop_Update();
               break;
            case BasicMoveReference.LayingOnGround:
               Character.MovesHelper.LayingOnGround_Update();
               break;
            case BasicMoveReference.FallDownBack:
               Character.MovesHelper.FallOnBackUpdate();
               break;
         }
      }

      // Edge balance needs an edge underfoot; off both edges, with no move and no stun, it falls
      // back to Idle.
      if (Character.CurrentMove.Move == null && !Character.BehaviourState.IsStunned && Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_edgeBalance
          && !Character.Movement.State.OnPlatformEdgeLeft
          && !Character.Movement.State.OnPlatformEdgeRight)
      {
         Character.MovesHelper.Idle_Start();
      }

      if (Character.CurrentBasicMove == null)
      {
         Character.MovesHelper.Idle_Start();
      }
   }

   /// <summary>
   /// Chooses the pose a stunned character takes at the top of its arc. Knockback below
   /// lightHurtLimit drops into the normal jump fall. Knockback above launcherForceLimit starts
   /// FallDown with the estimated time until landing. Anything in between keeps its current
   /// animation.
   /// </summary>
   public void UpdateStunAnimApexReached()
   {
      if (Character.BehaviourState.IsStunned)
      {
         float timeToFall = 0f;

         // While the stun force still points upward, the remaining air time is estimated from that
         // force; otherwise the time is that of a fall over the distance to the ground below.
         if (Character.Movement.ExternalForces.y>0)
         {
            timeToFall = Character.Movement.GetPossibleAirTime(Character.Movement.ExternalForces.y);
         }
         else
         {
            timeToFall = Character.Movement.GetFallTime(Character.Movement.State.GroundHitInfo.distance);
         }
         
         float hurtAngle = Character.GetOrientationAngle();
         if (LastHitData.knockbackMagnitude < GameplayController.GAMEPLAY_CONFIG.hitOptions.lightHurtLimit)
         {
            Character.MovesHelper.JumpFall_Start();
         }
         else if (LastHitData.knockbackMagnitude > GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit)
         {
            Character.MovesHelper.FallDown(hurtAngle, timeToFall);
         }
      }
   }

   /// <summary>
   /// Three-state answer: null when not in sprint break, false before sprint break has played
   /// customFAF input frames, and true after. For example, customFAF 6 at 1/60 s per input step
   /// gives a 0.1 s limit. A customFAF of 0 keeps the answer false for the whole sprint break.
   /// </summary>
   public bool? CheckCanInterruptSprintBreak()
   {
      if (Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_sprintBreak)
      {
         int frames = Character.MovesHelper.BasicMoves.bm_sprintBreak.customFAF;
         float limit = (float)frames * GameplayController.InputDeltaTime;
         if (frames > 0 && Character.MecanimHelper.CurrentAnimationData.secondsPlayed >= limit)
         {
            return true;
         }
         else
         {
            return false;
         }
      }
      return null;
   }

   /// <summary>
   /// Lets a grounded landing be cut short once its customFAF has elapsed, then picks a new basic
   /// move at once. Landing states other than LandHeavy and LandSoft use 0 frames, so any elapsed
   /// time meets the limit.
   /// </summary>
   public void CheckInterruptLanding()
   {
      if (Character.BehaviourState.IsLanding && Character.Movement.State.IsGrounded)
      {
         int frames = 0;
         switch (Character.CurrentBasicMove.reference)
         {
            case BasicMoveReference.LandHeavy:
               frames = Character.MovesHelper.BasicMoves.bm_landingHeavy.customFAF;
               break;
            case BasicMoveReference.LandSoft:
               frames = Character.MovesHelper.BasicMoves.bm_landingSoft.customFAF;
               break;
         }

         float limit = (float)frames * GameplayController.InputDeltaTime;
         if (Character.MecanimHelper.CurrentAnimationData.secondsPlayed >= limit)
         {
            Character.MovesHelper.KillCurrentBasicMove(false);
            // With the basic move killed, PlayBasicMoves can start locomotion, or fall back to
            // Idle, in the same frame.
            this.PlayBasicMoves();
            return;
         }
         
      }
   }

   public void ClearJumpCache()
   {
      jumpCache.Clear();
   }


   /// <summary>
   /// Starts at most one move per call, chosen from the cached input moves and the special moves.
   /// It then kills a finished one-shot move and ages the cache.
   /// </summary>
   protected virtual void ResolveMove()
   {
      
      // Ghost characters neither start nor end moves here, and their cache is not aged.
      if (Character.BehaviourState.IsGhost)
      {
         return;
      }
      Character.ClearCacheMovesIfStunned();
      
      if (Character.CurrentMove.Move)
      {
         this.Character.MovesHelper.CacheNonInputMoves(Character.CurrentMove);
      }

      // Because && binds tighter than ||, this reads as: stored moves exist and (there is no move,
      // or it is cancelable, or it is past its FAF); or else any special move is cached, in which
      // case the block runs even during a move that cannot be cancelled.
      if ((Character.CurrentMove.Move == null || Character.CurrentMove.cancelable || Character.CurrentMove.FAFPassed) && Character.HasStoredMoves() || Character.SpecialMoveCached())
      {
         UpdateCachedMoves();

         bool isCommitedMove = false;
         StoredMove bestLinkMove = null;
         bool shouldFlipDuringMove = false;
         if (Character.CurrentMove.Move)
         {

            // A running move first looks for a link among its frame links. isCommitedMove,
            // returned by reference, lets a committed link skip the stance check below.
            StoredMove lMove = Character.FindBestLinkMove(ref isCommitedMove);
            if (lMove != null)
            {
               bestLinkMove = lMove;
               // Auto-orienting moves flip the character when the stored horizontal sign opposes
               // facing; for example, DirectionSign 1 with a stored sign of -1 gives -1, which is
               // below 0.
               if (lMove.move.autoOrientate && lMove.horizontalDirectionSign * Character.DirectionSign < 0)
               {
                  shouldFlipDuringMove = true;
               }
            }
         }

         if (bestLinkMove == null)
         {
            // Without a link, a fresh move is allowed only when there is no move, the current move
            // is past its FAF, or a special move is waiting.
            if (Character.CurrentMove.Move == null || Character.CurrentMove.FAFPassed ||
                Character.SpecialMoveCached())
            {

               StoredMove nLinkMove = GetFirstNonLinkMove();
               if (nLinkMove != null)
               {
                  bestLinkMove = nLinkMove;
                  if (nLinkMove.move.autoOrientate && nLinkMove.horizontalDirectionSign * Character.DirectionSign < 0)
                  {
                     shouldFlipDuringMove = true;
                  }
               }
            }
         }

         if (bestLinkMove != null)
         {
            // Stance conditions are checked unless the link was committed. SetCurrentMove can
            // still refuse the move, in which case the cache is kept for the next frame.
            if (isCommitedMove || MovesHelper.ValidateMoveStances(bestLinkMove.move.executionConditions, Character))
            {
               MoveInfo bestMove = bestLinkMove.move;

               if (Character.SetCurrentMove(bestMove, bestLinkMove.startUpFrame))
               {
                  // Using a recovery move marks the recovery as spent. Used during a meteor smash
                  // with stun left, it also cancels the stun and plays the meteor-cancel effects.
                  if (Character.CurrentMove.Move.recoveryMove)
                  {
                     Character.BehaviourState.RecoveryPerformed = true;
                     if (StunTime > 0 && Character.BehaviourState.IsMeteorSmash)
                     {
                        ReleaseStun();
                        Character.SpawnMeteorCancelEffects();
                     }
                  }

                  // With specialMovesUseRage on, a special move pays its rage cost when it starts;
                  // the ENTER_RAGE move is exempt.
                  if (GameplayController.GAMEPLAY_CONFIG.rageOptions.specialMovesUseRage && Character.CurrentMove.Move.specialAttack && Character.CurrentMove.Move.customMoveType != CustomMoveLogic.ENTER_RAGE)
                  {
                     Character.Controller.RemoveRage(Character.CurrentMove.Move.rageCost, false);
                  }
                  // A started move clears the jump buffer, any queued turn and the pending grab
                  // target, then empties the cache so leftover inputs cannot start a second move.
                  ClearJumpCache();
                  if (GameplayController.DEBUG.enableDebugLogs)
                  {
                     // Debug.Break pauses the editor, so with enableDebugLogs on, play stops at
                     // every move start.
                     Debug.Break();
                  }

                  if (shouldFlipDuringMove)
                  {
                     Character.Flip();
                  }

                  ResetCacheTurnedMove();
                  tmpGrabvictim = null;

                  Character.ClearStoredMoves();
               }
            }
         }
      }

      // A Once-wrapped move that has reached its last frame is killed, and the cached moves are
      // cleared with it.
      if (Character.CurrentMove.Move && Character.CurrentMove.currentFrame >= Character.CurrentMove.totalFrames && Character.CurrentMove.Move.wrapMode == AnimationWrapMode.Once)
      {
         Character.ClearStoredMoves();
         Character.KillCurrentMove(null, true);
      }

      // Buffered moves age by one input step after this frame's choice is made.
      Character.UpdateCacheMoves(GameplayController.InputDeltaTime);
   }


   public LedgeGrabAnchorPoint LedgeGrabPoint { get; set; }



   /// <summary>
   /// Tests every ledge point against a rectangle anchored at that point; the probe is the
   /// character's x position at head height. A character facing the way the ledge points uses the
   /// width scaled by ledgeGrabBackwardsMultiplier. Each point that passes calls EnterLedgeGrab, so
   /// when several pass, the last one tested stays stored.
   /// </summary>
   private void CheckLedgeGrab()
   {
      if (CanLedgeGrab())
      {
         // ledgeGrabTreshold holds the grab width in x and the height in y.
         float ledgeGrabWidth = Character.CharacterInfo.physics.ledgeGrabTreshold.x;
         float ledgeGrabHeight = Character.CharacterInfo.physics.ledgeGrabTreshold.y;

         Vector2 ledgeGrabAreaCenter = new Vector2(Character.Movement.CurrentPosition.x, Character.Movement.HeadHeight);
         for (int i = 0; i < GameplayController.Instance.LedgeGrabPoints.Count; i++)
         {
            var ledgePoint = GameplayController.Instance.LedgeGrabPoints[i];
            float ledgeWidth = Character.DirectionSign*ledgePoint.direction > 0
               ? ledgeGrabWidth*GameplayController.GAMEPLAY_CONFIG.physicsOptions.ledgeGrabBackwardsMultiplier
               : ledgeGrabWidth;
            // The character must be inside the rectangle, and the space at the ledge must be free
            // of blocks.
            if (GetGrabRectangle(ledgePoint, ledgeWidth, ledgeGrabHeight).Contains(ledgeGrabAreaCenter) && SpaceAvailableForLedgeGrab(ledgePoint))
            {
               EnterLedgeGrab(ledgePoint);
            }

         }
      }

   }

   /// <summary>
   /// A grounded character with stun left and a recent accepted tech press gets techGround as its
   /// only special move. Because this runs after ResolveMove, the move is picked up on a later
   /// input frame.
   /// </summary>
   private void CheckTeching()
   {

      if (_stunTime > 0 && Character.Movement.State.IsGrounded && CanTech())
      {
         Character.specialMoves = new MoveInfo[] {Character.CharacterInfo.moveSet.techGround};
      }

   }

   /// <summary>
   /// Marks the ledge as held and offers ledgeGrab as the only special move; ResolveMove starts the
   /// move itself.
   /// </summary>
   public void EnterLedgeGrab(LedgeGrabAnchorPoint ledgeGrabPoint)
   {
      Character.Movement.State.LedgeGrabPoint = ledgeGrabPoint;
      Character.Movement.State.OnLedgeGrab = true;
      Character.specialMoves = new MoveInfo[1] { Character.CharacterInfo.moveSet.ledgeGrab };
      tmpGrabvictim = null;
   }



   /// <summary>
   /// A grab is possible when the character is not stunned, grabbed, in a meteor or holding a
   /// victim, is airborne, and is past the hit timeout. It also needs one of two states. The first
   /// is no move or past FAF, while falling with the stick not pushed mainly downward. The second
   /// is a move whose executionConditions allow ledge grabs. The timeout is
   /// ledgeGrabHitFrameTimeout frames at the preloaded fps; for example, 30 frames at 60 fps blocks
   /// grabs for 0.5 s after the last hit.
   /// </summary>
   private bool CanLedgeGrab()
   {
       
      float verticalInput = Input.CheckDeadZone(InputType.VerticalAxis, CurrentVerticalInput);
      float horizontalInput = Input.CheckDeadZone(InputType.VerticalAxis, CurrentHorizontalInput);
      return
         StunTime <= 0 && Character.BehaviourState.IsGrabbed == false && Character.BehaviourState.InMeteor==false && GrabVictim == null &&
         ((Character.CurrentMove.Move == null || Character.CurrentMove.FAFPassed) &&
         (Character.Movement.VelocityLastFrame.y < 0 && (verticalInput >= 0 || Mathf.Abs(verticalInput) < Mathf.Abs(horizontalInput))) ||
          (Character.CurrentMove.Move && Character.CurrentMove.Move.executionConditions.canLedgeGrab))
         && !Character.Movement.State.IsGrounded
         &&
         LastHitData.atTime + (float)(GameplayController.GAMEPLAY_CONFIG.physicsOptions.ledgeGrabHitFrameTimeout) / EntryPoint.PRELOADED_CONFIG.fps <
         GameplayController.Instance.GameplayTime;
   }

   /// <summary>
   /// Frees the ledge for another character. If a move is running, it is killed and ledgeGrabTaken
   /// becomes the only special move.
   /// </summary>
   public void LedgeOvertaken()
   {
      if (Character.Movement.State.OnLedgeGrab)
      {
         Character.Movement.State.LedgeGrabPoint.FreeLedge(Character);
         Character.Movement.State.LedgeGrabPoint = null;
         Character.Movement.State.OnLedgeGrab = false;

         if (Character.CurrentMove.Move)
         {
            Character.KillCurrentMove(null,false);
            Character.specialMoves = new MoveInfo[] { Character.CharacterInfo.moveSet.ledgeGrabTaken };
            tmpGrabvictim = null;
         }
      }
   }

   /// <summary>
   /// A ledge blocked by an enabled ice-block projectile, or by a box-shaped hitbox collider of an
   /// environment damage receiver, cannot be grabbed. Colliders of other shapes are ignored.
   /// </summary>
   private bool SpaceAvailableForLedgeGrab(LedgeGrabAnchorPoint ledgeAnchor)
   {
      
      foreach (ProjectileController projectileController in GameplayController.Instance.Projectiles)
      {
         if(projectileController!=null)
         if (projectileController is IceBlocksProjectile && projectileController.enabled)
         {
            IceBlocksProjectile projectile = (IceBlocksProjectile)projectileController;
            // The ice block's box is on its mainProjectileFX object.
            BoxCollider projectileCollider = projectile.mainProjectileFX.GetComponent<BoxCollider>();
            if (IsCollidingWithIceBlock(projectileCollider, ledgeAnchor))
            {
               return false;
            }
         }
      }

      foreach (EnvironmentDamageReceiver environmentDamageReceiver in GameplayController.Instance.EnvDamageReceivers)
      {
         if (environmentDamageReceiver != null)
         {
            for (int i = 0; i < environmentDamageReceiver.hitBoxColliders.Length; i++)
            {
               if (environmentDamageReceiver.hitBoxColliders[i] is BoxCollider)
               {
                  if (IsCollidingWithIceBlock((BoxCollider)environmentDamageReceiver.hitBoxColliders[i], ledgeAnchor))
                  {
                     return false;
                  }
               }
            }
         }
      }

      return true;
   }


   /// <summary>
   /// Builds a probe 0.1 wide that hangs down from the ledge point on the side the ledge points to.
   /// It is as tall as the span between the character's top-left and bottom-left rays, and the
   /// method reports whether it overlaps the block's rectangle. For example, a ledge at (4, 2) with
   /// direction 1 and a span of 1.5 gives a probe from x 4 to 4.1 and y 0.5 to 2.
   /// </summary>
   private bool IsCollidingWithIceBlock(BoxCollider blockCollider, LedgeGrabAnchorPoint ledgeGrabAnchor)
   {
      float width = 0.1f;
      float ledgeGrabWidth = Character.Movement.State.RayTopLeft.y - Character.Movement.State.RayBottomLeft.y;
      Rect ledgeGrabRect = ledgeGrabAnchor.direction > 0
         ? new Rect(ledgeGrabAnchor.PointPosition.x, ledgeGrabAnchor.PointPosition.y - ledgeGrabWidth, width, ledgeGrabWidth)
         : new Rect(ledgeGrabAnchor.PointPosition.x - width , ledgeGrabAnchor.PointPosition.y - ledgeGrabWidth, width, ledgeGrabWidth);

      NordevexTools.DebugDrawRectangle(ledgeGrabRect);

      Rect blockRect = new Rect(blockCollider.bounds.min.x, blockCollider.bounds.min.y,  blockCollider.bounds.size.x, blockCollider.size.y);

      return ledgeGrabRect.Overlaps(blockRect);
   }

   /// <summary>
   /// Rectangle on the side the ledge points to, centred vertically on the ledge point. A point at
   /// (10, 5) with direction 1, width 1 and height 2 covers x 10 to 11 and y 4 to 6; with direction
   /// -1 it covers x 9 to 10.
   /// </summary>
   private Rect GetGrabRectangle(LedgeGrabAnchorPoint anchorPoint, float width, float height)
   {

      if (anchorPoint.direction > 0)
      {
         return new Rect(anchorPoint.PointPosition.x, anchorPoint.PointPosition.y-height/2f, width,height);
      }
      else
      {
         return new Rect(anchorPoint.PointPosition.x-width, anchorPoint.PointPosition.y - height / 2f, width, height);
      }
   }

   /// <summary>
   /// When special moves are offered, the first one TestSpecialMove accepts wins, and the special
   /// list is cleared whatever the outcome. A pending grab target becomes GrabVictim only when a
   /// move matched. Otherwise the first cached move that is not an exclusive chain move is used;
   /// the cache has been sorted by this point, so that is the best candidate.
   /// </summary>
   private StoredMove GetFirstNonLinkMove()
   {
      if (Character.specialMoves != null)
      {
         StoredMove sMove = null;
         for (int i = 0, iMax = Character.specialMoves.Length; i < iMax; i++)
         {
            StoredMove move = Character.MovesHelper.TestSpecialMove(Character.CurrentMove, Character.specialMoves[i], tmpGrabvictim);
            if (move != null)
            {
               sMove = move;
               break;
            }
         }


         if (sMove != null && tmpGrabvictim != null)
         {
            GrabVictim = tmpGrabvictim;
         }
         Character.ClearCachedSpecialMoves();
         return sMove;
      }
      else
      {
         for (int i = 0, iMax = Character.cachedMoves.Count; i < iMax; i++)
         {
            if (Character.cachedMoves[i].exlusiveChainMove == false)
            {
               return Character.cachedMoves[i];
            }
         }
      }
      return null;
   }

   /// <summary>
   /// Walks backwards so RemoveAt does not skip entries. An entry is dropped when its stored
   /// direction sign and the current one are both non-zero and opposite. For example, a stored
   /// horizontal +1 with the stick now at -1 gives -1 and is dropped; a 0 on either side keeps the
   /// entry.
   /// </summary>
   private void UpdateCachedMoves()
   {
      for (int i = Character.cachedMoves.Count - 1; i >= 0; i--)
      {
         StoredMove storedMove = Character.cachedMoves[i];
         if (storedMove.verticalDirectionSign * GetVerticalDirectionSign(storedMove) < 0
             || storedMove.horizontalDirectionSign * GetHorizontalDirectionSign(storedMove) < 0)
         {
            Character.cachedMoves.RemoveAt(i);
         }
      }
      
      // Sorted after filtering, so GetFirstNonLinkMove can take the first usable entry.
      NordevexTools.NordevexInsertionSort(Character.cachedMoves, storedMoveCompare);
   }

   /// <summary>
   /// Starts the move without checking IsJustStarted. CheckOponentOverrides uses it to play an
   /// override move on the victim within the same frame.
   /// </summary>
   private void ExecuteReactiveMove(CurrentMoveInfo currentMove)
   {
      StartNewMove(currentMove);
      SetCurrentFrameData(currentMove);
   }

   /// <summary>
   /// Plays the animation only on the move's first frame; the frame phase is updated on every input
   /// frame.
   /// </summary>
   private void ExecuteMoveData(CurrentMoveInfo currentMove)
   {
      if (currentMove.IsJustStarted)
      {
         StartNewMove(currentMove);
      }

      SetCurrentFrameData(currentMove);
   }

   /// <summary>
   /// Cuts a landing back to Idle and counts air moves. It then picks the blend rule from the
   /// animation being left, using its basic move if there is one and its move otherwise. The new
   /// move plays from overrideStartupFrame with the rule's transition time, or with no transition
   /// when there is no rule.
   /// </summary>
   private void StartNewMove(CurrentMoveInfo currentMove)
   {
      if (Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_landingSoft || Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_landingHeavy)
      {
         Character.MovesHelper.Idle_Start();
      }
      if (Character.BehaviourState.IsJumping)
      {
         Character.MovesHelper.totalAirMoves++;
      }
      // Normalized animation time for overrideStartupFrame, so the animation can begin part-way
      // through.
      float starAtSpecificFrame = Character.MovesHelper.GetAnimationNormalizedTime(currentMove.overrideStartupFrame, currentMove);
      if (Character.MecanimHelper.CurrentAnimationData!=null)
      {
         if (Character.MecanimHelper.CurrentAnimationData.basicMove!=null)
         {
            lastUsedBlendingRule = BlendingRules.FindBestRule(Character.MecanimHelper.CurrentAnimationData.basicMove, currentMove.Move);
         }
         else
         {
            lastUsedBlendingRule = BlendingRules.FindBestRule(Character.MecanimHelper.CurrentAnimationData.move, currentMove.Move);
         }
      }
      else
      {
         lastUsedBlendingRule = currentMove.Move.blendInRules.GetDefaultRule();
      }

      float transitionTimer = 0f;
      if (lastUsedBlendingRule != null)
      {
         transitionTimer = lastUsedBlendingRule.GetValue();
      }
      Character.MecanimHelper.PlayMove(currentMove.Move, transitionTimer, starAtSpecificFrame);
      Character.MecanimHelper.SetSpeed(currentMove.Move.animationSpeed);
   }



   /// <summary>
   /// With 5 startup and 3 active frames, frames up to 5 are startup, 6 to 8 active, and 9 onward
   /// recovery.
   /// </summary>
   private static void SetCurrentFrameData(CurrentMoveInfo currentMove)
   {
      if (currentMove.currentFrame <= currentMove.Move.startUpFrames)
      {
         currentMove.currentFrameData = CurrentFrameData.StartupFrames;
      }
      else if (currentMove.currentFrame > currentMove.Move.startUpFrames &&
          currentMove.currentFrame <= currentMove.Move.startUpFrames + currentMove.Move.activeFrames)
      {
         currentMove.currentFrameData = CurrentFrameData.ActiveFrames;
      }
      else
      {
         currentMove.currentFrameData = CurrentFrameData.RecoveryFrames;
      }
   }

   /// <summary>
   /// Runs one input frame of the current move's gameplay. That covers the statistic and
   /// custom-logic start hooks, self-applied forces, frame links, projectiles, invincibility and
   /// gear windows, and hurtbox placement. It also covers hit tests against characters, environment
   /// receivers and projectiles, grab overrides, body-part visibility and camera cinematics.
   /// </summary>
   private void ExecuteMoveLogic(CurrentMoveInfo currentMove)
   {
      if (currentMove.IsJustStarted)
      {
         // Only moves that can hurt something count as an attack in statistics.
         if (currentMove.Move.hits.Length > 0 || currentMove.Move.projectiles.Length > 0)
         {
            statistics.playerStats.IncrementAttackCount();    
         }
      }
      if (currentMove.CustomMoveLogic != null)
      {
         if (currentMove.IsJustStarted)
         {
            currentMove.CustomMoveLogic.OnMoveStart(currentMove);
         }
         currentMove.CustomMoveLogic.BeforeMoveUpdate(currentMove);
      }

      Vector2 appliedForce = Vector2.zero;

      if (currentMove.Move)
      {
         for (int i = 0, iMax = currentMove.Move.appliedForces.Length; i < iMax; i++)
         {
            AppliedForce itAppliedForce = currentMove.Move.appliedForces[i];
            AppliedForceChanges itCurrentAppliedForce = currentMove.appliedForcesChanges[i];

            // A force starts at its startFrame. When startFrame equals endFrame it is a one-shot
            // guarded by casted, so it fires once; otherwise it is applied again on every input
            // frame through endFrame.
            if (currentMove.currentFrame >= itAppliedForce.force.startFrame)
            {
               if (itAppliedForce.force.endFrame == itAppliedForce.force.startFrame)
               {
                  if (!itCurrentAppliedForce.casted)
                  {
                     Vector2 force = CalculateSelfAppliedForce(itAppliedForce, itCurrentAppliedForce, currentMove);
                     itCurrentAppliedForce.casted = true;
                     Character.ResetForces(itAppliedForce.resetPreviousHorizontal, itAppliedForce.resetPreviousVertical);
                     // lerpToZeroOnEnd makes the push a decaying hit force; without it the force
                     // is added as a constant force.
                     if (itAppliedForce.lerpToZeroOnEnd)
                     {
                        Character.AddHitForce(force);
                     }
                     else
                     {
                        Character.AddConstantHitForce(force);
                     }
                  }
               }
               else if (currentMove.currentFrame <= itAppliedForce.force.endFrame)
               {
                  Vector2 force = CalculateSelfAppliedForce(itAppliedForce, itCurrentAppliedForce, currentMove);
                  // Earlier forces are reset on the first frame of the range, or on every frame
                  // when resetEveryFrame is set.
                  if (currentMove.currentFrame == itAppliedForce.force.startFrame || itAppliedForce.resetEveryFrame)
                  {
                     Character.ResetForces(itAppliedForce.resetPreviousHorizontal, itAppliedForce.resetPreviousVertical);
                  }
                  // On the last frame, a lerpToZeroOnEnd force switches to a decaying hit force so
                  // the motion eases out; earlier frames add it as a constant force.
                  if (currentMove.currentFrame == itAppliedForce.force.endFrame && itAppliedForce.lerpToZeroOnEnd)
                  {
                     Character.AddHitForce(force);
                  }
                  else
                  {
                     Character.AddConstantHitForce(new Vector3(force.x, force.y, 0));
                  }
               }
            }
         }
      }

      MoveInfo nextMove = null;
      if (currentMove.Move)
      {
         CheckFrameLinks(currentMove);
         for (int i = 0, iMax = currentMove.Move.projectiles.Length; i < iMax; i++)
         {
            Projectile projectile = currentMove.Move.projectiles[i];
            // Projectiles cast on their exact castingFrame. A singleton projectile whose instance
            // already exists is not cast again; instead its fallStunMove, if any, becomes the move
            // started at the end of this method.
            if (projectile.castingFrame == currentMove.currentFrame)
            {
               if (!projectile.isSingleton || !Character.CheckProjectileSingleton(projectile.singletonID))
               {
                  currentMove.CastProjectile(projectile, Character);
               }
               else if (projectile.fallStunMove != null)
               {
                  nextMove = projectile.fallStunMove;
               }
            }
         }
         CheckInviciblyBodyParts(currentMove);
         CheckDisableGears(currentMove);
      }

      if (currentMove.Move)
      {
         // Hurtbox positions follow their body parts on every input frame, and the offset's x is
         // mirrored by facing. For example, offset (0.5, 0.2) while facing left lands at the part
         // position plus (-0.5, 0.2).
         for (int h = 0, hMax = currentMove.Move.hits.Length; h < hMax; h++)
         {

            Hit hit = currentMove.Move.hits[h];
            HitInstance hitChange = currentMove.hitChanges[h];
            for (int hurtBox = 0, hurtBoxMax = hit.hurtBoxes.Length; hurtBox < hurtBoxMax; hurtBox++)
            {
               HurtBoxInstance itBox = hitChange.hurtBoxes[hurtBox];
               itBox.Position = Character.HitBoxesScript.GetBodyPartPosition(itBox.HurtBox.bodyPart);
               if (itBox.HurtBox.offSet != Vector2.zero)
               {
                  itBox.Position += new Vector3(itBox.HurtBox.offSet.x * Character.DirectionSign, itBox.HurtBox.offSet.y);
               }
            }
         }

      }

      if (currentMove.Move)
      {
         // Every controller's character, this one included, goes through CanHit before the
         // collision tests.
         for (int i = 0, count = GameplayController.Instance.CharacterControllers.Count; i < count; i++)
         {
            BrawlerCharacter opponent = GameplayController.Instance.CharacterControllers[i].Character;
            if (GameplayController.Instance.CanHit(Character, opponent, true))
            {
               CheckCharacterHits(currentMove, opponent);
            }
         }
      }

      // Override moves for a held victim are driven by the grabbing move's frame counter.
      if (currentMove.Move && GrabVictim)
      {
         CheckOponentOverrides(currentMove, GrabVictim);
      }

      if (currentMove.Move)
      {
         // Receivers are walked from the end. Missing or dead receivers, and receivers this
         // character owns, are skipped.
         for (int i = GameplayController.Instance.EnvDamageReceivers.Count - 1; i >= 0; i--)
         {
            EnvironmentDamageReceiver received = GameplayController.Instance.EnvDamageReceivers[i];
            if (received && received.IsAlive() && received.Owner != Character)
            {
               CheckEnvDamageReceiverHits(currentMove, received);
            }

         }

         for (int i = 0, count = GameplayController.Instance.Projectiles.Count; i < count; i++)
         {
            ProjectileController projectileController = GameplayController.Instance.Projectiles[i];
            // Only active, hittable projectiles owned by another character can be struck by move
            // hits.
            if (projectileController.ProjectileActive && projectileController.ProjectileInfo.hittable && projectileController.Owner != Character)
            {
               CheckProjectileHits(currentMove, projectileController);
            }
         }
      }

      if (currentMove.Move)
      {
         for (int count = currentMove.Move.bodyPartVisibilityChanges.Length, i = 0; i < count; i++)
         {
            BodyPartVisibilityChange bodyPartVisibilityChange = currentMove.Move.bodyPartVisibilityChanges[i];
            // Each visibility change fires once, on its castingFrame; the casted flags are kept
            // per CurrentMoveInfo.
            if (bodyPartVisibilityChange.castingFrame == currentMove.currentFrame &&
                !currentMove.bodyPartVisibilityChangesCasted[i])
            {
               foreach (BodyPart part in bodyPartVisibilityChange.bodyParts)
               {
                  var bp = this.Character.HitBoxesScript.GetBodyPartTransform(part);

                  bp.gameObject.SetActive(bodyPartVisibilityChange.visible);
               }

               currentMove.bodyPartVisibilityChangesCasted[i] = true;
            }
         }

         // The list of started cinematics is reset when a move begins, so each camera movement
         // plays at most once per move. A movement whose castingFrame has passed waits while
         // another cinematic runs and starts on the first free frame.
         if (currentMove.IsJustStarted)
         {
            castedCinematixIndices.Clear();
         }
         for (int i = 0; i < currentMove.Move.cameraMovements.Length; i++)
         {
            if (currentCinematix == null && !castedCinematixIndices.Contains(i) && currentMove.currentFrame >= currentMove.Move.cameraMovements[i].castingFrame)
            {
               castedCinematixIndices.Add(i);
               StartCinematix(currentMove.Move.cameraMovements[i]);
            }
         }

      }
      // Cleared after all the steps above, so every start-only branch in ExecuteMoveData and here
      // saw the first frame exactly once.
      currentMove.IsJustStarted = false;

      // A singleton projectile's fallStunMove replaces the current move only after this frame's
      // logic has finished with the old move.
      if (nextMove)
      {
         Character.SetCurrentMove(nextMove);
      }
   }

   /// <summary>
   /// Takes the camera for this controller and spawns the camera animation at the character. A
   /// character that flips by mirroring gets the animation mirrored on X when facing left. The
   /// spawned object takes the character's rotation before it stores the camera's starting pose and
   /// starts.
   /// </summary>
   private void StartCinematix(CameraMovement cameraMovement)
   {
      currentCinematix = cameraMovement;
      cinematixTime = 0f;
      GameplayController.Instance.ProCameraController.SetCameraOwner(this);
      cameraAnimObj = Instantiate(cameraMovement.prefab) as CameraAnimation;
      cameraAnimObj.name = "CameraAnimObj";
      cameraAnimObj.transform.position = Character.Movement.CurrentPosition;
      if (!Character.IsFacingRight && Character.CharacterInfo.flipByMirroring)
      {
         var originalTransformScale = cameraAnimObj.transform.localScale;
         cameraAnimObj.transform.localScale = new Vector3(-originalTransformScale.x, originalTransformScale.y, originalTransformScale.z);
      }

      cameraAnimObj.transform.rotation = Character.transform.rotation;
      cameraAnimObj.StoreOriginalCameraPos(GameplayController.Instance.ProCameraController);
      cameraAnimObj.overrideDOF = cameraMovement.DOFOverride;
      cameraAnimObj.StartCameraAnim(cameraMovement.fadeInLength, cameraMovement.fadeOutLength, cameraMovement.overrideFocalDistance);
   }


   /// <summary>
   /// Turns an AnimationForce into a vector aimed by the stick. The stick angle, measured relative
   /// to facing, is clamped into the window from force.angle to force.angle + angleRange. With no
   /// stick input, the last aimed direction or force.defaultAngle is used. Magnitudes come from the
   /// frame curves when the force spans several frames, and from the fixed fields otherwise.
   /// </summary>
   public Vector2 ForceByControllerDirection(AnimationForce force, AppliedForceChanges currentAddedForce, CurrentMoveInfo currentMove)
   {
      Vector2 startDirection = Character.IsFacingRight ? Vector2.right : Vector2.left;
      Vector2 inputDirection = new Vector2(_currentHorizontalInput, _currentVerticalInput);
      float magnitude = 0f;
      float magnitudeX = 0f;
      float magnitudeY = 0f;
      float lerpSpeed = 0f;
      if (force.lerpDirectionOnControllerInput)
      {
         // The curve, evaluated at the current frame, gives how fast the direction may swing
         // toward the stick.
         lerpSpeed = force.directionOfControllerLerpSpeed.Evaluate(currentMove.currentFrame);
      }
      if (currentMove != null && force.endFrame != force.startFrame)
      {
         if (force.separateAxisMagnitudes)
         {
            magnitudeX = force.magnitudeCurveX.Evaluate(currentMove.currentFrame);
            magnitudeY = force.magnitudeCurveY.Evaluate(currentMove.currentFrame);
         }
         else
         {
            magnitude = force.magnitudeCurve.Evaluate(currentMove.currentFrame);
            
         }
      }
      else
      {
         if (force.separateAxisMagnitudes)
         {
            magnitudeX = force.magnitudeOnX;
            magnitudeY = force.magnitudeOnY;
         }
         else
         {
            magnitude = force.magnitude;
         }
      }
      Vector2 inputDir;
      inputDir = new Vector2();
      // The stick counts only when its squared length exceeds that of the two movement thresholds
      // taken as a vector; for example, thresholds 0.3 and 0.4 need a stick longer than 0.5.
      if (inputDirection.sqrMagnitude > new Vector2(GameplayController.GAMEPLAY_CONFIG.inputOptions.horizontalMovementThreshold, GameplayController.GAMEPLAY_CONFIG.inputOptions.verticalMovementThreshold).sqrMagnitude)
      {
         Quaternion inputQ = Quaternion.identity;
         // Facing left, the rotation is taken the other way round, so for both facings a positive
         // angle means upward relative to the facing direction.
         if (Character.IsFacingRight)
         {
            inputQ = Quaternion.FromToRotation(startDirection, inputDirection);
         }
         else
         {
            inputQ = Quaternion.FromToRotation(inputDirection, startDirection);
         }
         Quaternion minQ = Quaternion.Euler(0f, 0f, force.angle);
         var maxQ = Quaternion.Euler(0f, 0f, force.angleRange);

          maxQ = maxQ * minQ;


         // Extracts the rotation about Z from the quaternion with the standard atan2 formula,
         // giving -180 to 180 degrees after conversion.
         float rotationAngle = (float) (Math.Atan2(
            2.0 * (inputQ.x * inputQ.y + inputQ.w * inputQ.z),
            inputQ.w * inputQ.w + inputQ.x * inputQ.x - inputQ.y * inputQ.y - inputQ.z * inputQ.z));
         float desiredAngle = rotationAngle / (float) Math.PI * 180f;

         // eulerAngles.z is already in 0 to 360. When the window crosses 0°, min is moved below
         // zero so that min ≤ max; for example, angle 330 with range 60 gives min -30 and max 30.
         float minAngle = minQ.eulerAngles.z;
         float maxAngle = maxQ.eulerAngles.z;
         {
         
            if (desiredAngle < 0)
            {
               desiredAngle += 360;
            }

            if (maxAngle < 0)
            {
               maxAngle += 360;
            }

            if (minAngle < 0)
            {
               minAngle += 360;
            }

            if (minAngle > maxAngle)
            {
               minAngle -= 360;
            }
         }
         // Outside the window, the angle snaps to whichever edge is nearer on the circle. For
         // example, with a window of 30 to 90 and the stick at 270, the stick is 120° from 30 and
         // 180° from 90, so it becomes 30.
         if (desiredAngle < minAngle || desiredAngle > maxAngle)
         {
            float dToMax = Quaternion.Angle(Quaternion.Euler(0f, 0f, desiredAngle),
               Quaternion.Euler(0f, 0f, maxAngle));
            float dToMin = Quaternion.Angle(Quaternion.Euler(0f, 0f, desiredAngle),
               Quaternion.Euler(0f, 0f, minAngle));

            if (Mathf.Abs(dToMax) < Mathf.Abs(dToMin))
            {
               desiredAngle = maxAngle;
            }
            else
            {
               desiredAngle = minAngle;
            }
         }
         Quaternion inputQ2 = Quaternion.Euler(0f, 0f, desiredAngle);

         inputDir = inputQ2 * startDirection;
         // The aimed direction is remembered together with the facing at that moment, so frames
         // without stick input keep the last aim.
         if (currentAddedForce != null)
         {
            currentAddedForce.lastControllerDirection = inputQ2 * startDirection;
            currentAddedForce.lastControllerDirectionCharacterFacingRight = Character.IsFacingRight;
         }

      }
      else
      {
         if (currentAddedForce != null && currentAddedForce.lastControllerDirection.HasValue)
         {
            inputDir = currentAddedForce.lastControllerDirection.Value;
            // When facing has changed since the aim was stored, its y is flipped before the
            // facing-left negation below is applied.
            if (Character.IsFacingRight != currentAddedForce.lastControllerDirectionCharacterFacingRight)
            {
               inputDir.y = -inputDir.y;
            }

         }
         else
         {
            inputDir = Quaternion.Euler(0f, 0f, force.defaultAngle) * startDirection;

         }

      }

      // Rotating the left-pointing start vector by a positive angle turns it downward, so y is
      // negated when facing left. For example, 30° gives (-0.87, -0.5), which becomes (-0.87,
      // 0.5).
      if (!Character.IsFacingRight)
      {
         inputDir.y = -inputDir.y;
      }

      if (force.lerpDirectionOnControllerInput && currentAddedForce != null && currentAddedForce.lastForceDirection != null)
      {
         // The direction eases from last frame's direction toward the new aim by lerpSpeed times
         // one input step; for example, lerpSpeed 10 at 1/60 s covers one sixth of the gap per
         // frame.
         inputDir = Vector2.Lerp(currentAddedForce.lastForceDirection.Value, inputDir, lerpSpeed * GameplayController.InputDeltaTime);
      }

      if (currentAddedForce != null)
      {
         currentAddedForce.lastForceDirection = inputDir;
      }

      Vector2 finalForce = Vector2.zero;
      // Separate magnitudes scale x and y independently, so the result is not just the direction
      // times one length.
      if (force.separateAxisMagnitudes)
      {
         finalForce = new Vector2(inputDir.x * magnitudeX, inputDir.y * magnitudeY);
      }
      else
      {
         finalForce = inputDir * magnitude;
      }

      return finalForce;
   }

   /// <summary>
   /// Force a move applies to its own character on this frame. Fixed-direction forces are mirrored
   /// on x by facing; controller-aimed forces come from ForceByControllerDirection. With
   /// magnitudeOfControllerInput, each axis is then scaled by the stick's deflection on that axis.
   /// For example, direction (1,1), magnitude 10 and facing left give (-7.07, 7.07), and a stick at
   /// (0.5, 0) makes that (-3.54, 0).
   /// </summary>
   private Vector2 CalculateSelfAppliedForce(AppliedForce addedForce, AppliedForceChanges currentAddedForce, CurrentMoveInfo currentMove)
   {
      
      float magnitude = 0f;
      float magnitudeX = 0f;
      float magnitudeY = 0f;
      if (addedForce.force.endFrame != addedForce.force.startFrame)
      {
         if (addedForce.force.separateAxisMagnitudes)
         {
            magnitudeX = addedForce.force.magnitudeCurveX.Evaluate(currentMove.currentFrame);
            magnitudeY = addedForce.force.magnitudeCurveY.Evaluate(currentMove.currentFrame);
         }
         else
         {
            magnitude = addedForce.force.magnitudeCurve.Evaluate(currentMove.currentFrame);
         }
      }
      else
      {
         if (addedForce.force.separateAxisMagnitudes)
         {
            magnitudeX = addedForce.force.magnitudeOnX;
            magnitudeY = addedForce.force.magnitudeOnY;
         }
         else
         {
            magnitude = addedForce.force.magnitude;
         }
      }
      
      Vector2 force = Vector2.zero;
      if (addedForce.force.directionOfControllerInput == false)
      {
         // Separate magnitudes multiply the raw direction components; a single magnitude uses the
         // normalized direction.
         if (addedForce.force.separateAxisMagnitudes)
         {
            force = new Vector2(addedForce.force.direction.x * magnitudeX, addedForce.force.direction.y * magnitudeY);
         }
         else
         {
            force = addedForce.force.direction.normalized * magnitude;
         }
         force.x *= Character.DirectionSign;
      }
      else
      {
         force = ForceByControllerDirection(addedForce.force, currentAddedForce, currentMove);
      }
      if (addedForce.force.magnitudeOfControllerInput)
      {
         force = new Vector2(force.x * Mathf.Abs(_currentHorizontalInput), force.y * Math.Abs(_currentVerticalInput));
      }
      return force;
   }




   /// <summary>
   /// Clamps an angle in degrees to [min, max] where the window may straddle 0°. Angles within 90°
   /// of 0° are moved to signed form, with min and max moved likewise, before clamping; the result
   /// comes back in 0 to 360. For example, angle 350 with min 340 and max 20 becomes -10 within -20
   /// to 20, stays -10, and returns 350.
   /// </summary>
   public static float ClampRotation(float angle, float min, float max)
   {
      if (angle <= 90f || angle >= 270f)
      {
         if (angle >= 180f)
         {
            angle -= 360f;
         }

         if (max >= 180f)
         {
            max -= 360f;
         }

         if (min >= 180f)
         {
            min -= 360f;
         }
      }

      angle = Mathf.Clamp(angle, min, max);
      if (angle < 0f)
      {
         angle += 360f;
      }

      return angle;
   }

   /// <summary>
   /// Maps negative inputs into 0 to 360 and, for a window crossing 0°, moves min below zero. For
   /// example, angle 10 with min 300 and max 30 is clamped within -60 to 30 and stays 10.
   /// </summary>
   public static float ClampRotation2(float angle, float min, float max)
   {
      if (angle < 0f)
      {
         angle += 360f;
      }

      if (max < 0f)
      {
         max += 360f;
      }

      if (min < 0f)
      {
         min += 360f;
      }

      if (min > max)
      {
         min -= 360f;
      }

      return Mathf.Clamp(angle, min, max);
   }

   /// <summary>
   /// Tests each active hit of the current move against one target character. Grab hits register on
   /// the held victim directly. Other hits gather their active hurtboxes and apply the per-target
   /// rehit rule. On contact they either trigger armor feedback, store a grab target, or register a
   /// strike on the target.
   /// </summary>
   private void CheckCharacterHits(CurrentMoveInfo currentMove, BrawlerCharacter opponent)
   {
      if (currentMove.Move)
      {

         for (int h = 0, hMax = currentMove.Move.hits.Length; h < hMax; h++)
         {
            if (currentMove.Move != null && h < currentMove.Move.hits.Length)
            {
               
               Hit hit = currentMove.Move.hits[h]; 
               HitInstance hitChange = currentMove.hitChanges[h];

               // Once a sweet-spot hit has landed during this move, only that hit stays live.
               if (hit.IsActiveForFrame(currentMove.currentFrame) && (currentMove.landedSweetSpotHit == null || currentMove.landedSweetSpotHit == hit))
               {

                  // Grab hits apply to the held victim on every active frame, with no collision
                  // test and no rehit bookkeeping.
                  if (hit.hitConfirmType == HitConfirmType.GrabHit)
                  {
                     if (GrabVictim)
                     {
                        hit.OwnerMove = currentMove.Move;
                        GrabVictim.Controller.RegisterHit(hit, null, Character);
                     }
                  }
                  else if (hit.hurtBoxes.Length > 0)
                  {
                     activeHurtboxesCurrent.Clear();

                     for (int j = 0, jMax = hit.hurtBoxes.Length; j < jMax; j++)
                     {
                        HurtBoxInstance hurtBox = hitChange.hurtBoxes[j];

                        if (hit.IsHurtBoxActiveForFrame(currentMove.currentFrame, hurtBox.HurtBox))
                        {
                           
                           activeHurtboxesCurrent.Add(hurtBox);
                        }
                     }
                     // Added before the rehit check, so the hurtboxes of a hit that cannot strike
                     // this target again are still published.
                     activeHurtboxesTotal.AddRange(activeHurtboxesCurrent);

                     // Rehit rule: a target already struck by this hit waits reHitRate frames. For
                     // example, struck on frame 10 with reHitRate 4, it is skipped on frames 11 to
                     // 13 and can be hit again from 14; with reHitRate 0 it is never struck twice.
                     // The break also stops testing this move's later hits against the same
                     // target.
                     if (hitChange.hitReceivers.ContainsKey(opponent.transform))
                     {
                        if (hit.reHitRate > 0)
                        {
                           if (hitChange.hitReceivers[opponent.transform] + hit.reHitRate > currentMove.currentFrame)
                           {
                              break;
                           }
                        }
                        else
                        {
                           break;
                        }
                     }
                     
                     MoveCollisionInfo collisionInfo = Character.HitBoxesScript.TestCollision(activeHurtboxesCurrent, opponent, hit.hitConfirmType);
                     if (collisionInfo!=null)
                     {
                        
                        // The contact reached a hidden hitbox. The strike is recorded against this
                        // target so the rehit timer still runs, the target shows armor feedback,
                        // and no more hits of this move are tested against it this frame.
                        if (collisionInfo.hitBoxHidden)
                        {
                           //NEGATE DAMAGE FOR THIS HIT (FOR OTHER CHARACTERS AND THE ENV RECEIVERS) BUT SPAWN ARMOR PARTICLES
                           if (hitChange.hitReceivers.ContainsKey(opponent.transform))
                           {
                              hitChange.hitReceivers[opponent.transform] = currentMove.currentFrame;
                           }
                           else
                           {
                              hitChange.hitReceivers.Add(opponent.transform, currentMove.currentFrame);
                           }
                           opponent.Controller.GetHitWhenInvincible();
                           return;
                        }


                        // A grab check does no damage. The touched character becomes the pending
                        // grab target, and the hit's grabMoves become the special moves
                        // ResolveMove tests next.
                        if (hit.hitConfirmType == HitConfirmType.GrabCheck)
                        {
                           tmpGrabvictim = opponent;
                           Character.specialMoves = hit.grabMoves;
                           return;
                        }
                        if (hit.hitConfirmType == HitConfirmType.Hit)
                        {
                           if (hit.sweetSpotHit)
                           {
                              currentMove.landedSweetSpotHit = hit;
                           }
                           // The held grab victim is not struck by regular hits.
                           if (GrabVictim==null || GrabVictim!=opponent)
                           {
                              hit.OwnerMove = currentMove.Move;
                              if (hitChange.hitReceivers.ContainsKey(opponent.transform))
                              {
                                 hitChange.hitReceivers[opponent.transform] = currentMove.currentFrame;
                              }
                              else
                              {
                                 hitChange.hitReceivers.Add(opponent.transform, currentMove.currentFrame);
                              }
                              // The strike is queued on the victim's controller rather than
                              // applied here.
                              opponent.Controller.RegisterHit(hit, collisionInfo, Character);
                              // Pull-self-in puts activePullIn where this character would stand if
                              // its characterBodyPart sat on the enemy's part: its own position
                              // plus (enemy part minus own part), with z zeroed. A zero position
                              // from GetBodyPartPosition is treated as a missing part.
                              if (hit.pullSelfIn.enemyBodyPart != BodyPart.none && hit.pullSelfIn.characterBodyPart != BodyPart.none)
                              {
                                 Vector3 enemyPartPos = opponent.HitBoxesScript.GetBodyPartPosition(hit.pullSelfIn.enemyBodyPart);
                                 if (enemyPartPos!=Vector3.zero)
                                 {
                                    activePullIn = new PullIn();
                                    activePullIn.position = transform.position + (enemyPartPos - Character.HitBoxesScript.GetBodyPartPosition(hit.pullSelfIn.characterBodyPart));
                                    activePullIn.speed = hit.pullSelfIn.speed;
                                    activePullIn.forceStand = hit.pullEnemyIn.forceStand;
                                    activePullIn.position.z = 0f;
                                    if (hit.pullEnemyIn.forceStand)
                                    {
                                       activePullIn.position.y = 0f;
                                       Character.Movement.ForceGrounded();
                                    }
                                 }
                              }
                              
                              // Marks the strike for CheckFrameLinks, which opens onStrike links.
                              currentMove.hitConfirmOnStrike = true;
                           }


                        }
                     }
                  }

               }
            }
            else
            {
               break;
            }
         }
      }
   }

   /// <summary>
   /// Uses an active window from activeFramesBegin to activeFramesEnds inclusive, the same rehit
   /// rule, and only Hit-type hits. On contact the receiver's GetHit applies the result at once.
   /// These hurtboxes are not added to activeHurtboxesTotal.
   /// </summary>
   private void CheckEnvDamageReceiverHits(CurrentMoveInfo currentMove, EnvironmentDamageReceiver envDamageReceiver)
   {
      for (int h = 0, hMax = currentMove.Move.hits.Length; h < hMax; h++)
      {
         Hit hit = currentMove.Move.hits[h];
         HitInstance hitInstance = currentMove.hitChanges[h];

         if (currentMove.currentFrame >= hit.activeFramesBegin && currentMove.currentFrame <= hit.activeFramesEnds)
         {
            if (hit.hitConfirmType == HitConfirmType.Hit)
            {
               activeHurtboxesCurrent.Clear();

               for (int j = 0, jMax = hit.hurtBoxes.Length; j < jMax; j++)
               {
                  HurtBoxInstance hurtBox = hitInstance.hurtBoxes[j];
                  if (hit.IsHurtBoxActiveForFrame(currentMove.currentFrame, hurtBox.HurtBox))
                  {
                     activeHurtboxesCurrent.Add(hurtBox);
                  }
               }

               if (hitInstance.hitReceivers.ContainsKey(envDamageReceiver.transform))
               {
                  if (hit.reHitRate > 0)
                  {
                     if (hitInstance.hitReceivers[envDamageReceiver.transform] + hit.reHitRate > currentMove.currentFrame)
                     {
                        break;
                     }
                  }
                  else
                  {
                     break;
                  }
               }

               MoveCollisionInfo collisionInfo = HitBoxesScript.TestCollision(envDamageReceiver.hitboxes, activeHurtboxesCurrent, hit.hitConfirmType);
               if (collisionInfo != null)
               {

                  if (hitInstance.hitReceivers.ContainsKey(envDamageReceiver.transform))
                  {
                     hitInstance.hitReceivers[envDamageReceiver.transform] = currentMove.currentFrame;
                  }
                  else
                  {
                     hitInstance.hitReceivers.Add(envDamageReceiver.transform, currentMove.currentFrame);
                  }
                  envDamageReceiver.GetHit(hit, collisionInfo, Character);
                  
               }
            }
         }
      }
   }


   /// <summary>
   /// Only hits flagged hitProjectiles can strike a projectile, within activeFramesBegin to
   /// activeFramesEnds inclusive and with the same rehit rule. A struck projectile impacts and is
   /// deactivated at once.
   /// </summary>
   private void CheckProjectileHits(CurrentMoveInfo currentMove, ProjectileController projectileController)
   {
      for (int h = 0, hMax = currentMove.Move.hits.Length; h < hMax; h++)
      {

         Hit hit = currentMove.Move.hits[h]; 
         HitInstance hitChange = currentMove.hitChanges[h];
         if (hit.hitProjectiles && (currentMove.currentFrame >= hit.activeFramesBegin && currentMove.currentFrame <= hit.activeFramesEnds))
         {
            if (hit.hitConfirmType == HitConfirmType.Hit)
            {
               activeHurtboxesCurrent.Clear();

               for (int j = 0, jMax = hit.hurtBoxes.Length; j < jMax; j++)
               {

                  HurtBoxInstance hurtBox = hitChange.hurtBoxes[j];
                  if (hit.IsHurtBoxActiveForFrame(currentMove.currentFrame, hurtBox.HurtBox))
                  {
                     activeHurtboxesCurrent.Add(hurtBox);
                  }
               }

               if (hitChange.hitReceivers.ContainsKey(projectileController.transform))
               {
                  if (hit.reHitRate > 0)
                  {
                     if (hitChange.hitReceivers[projectileController.transform] + hit.reHitRate > currentMove.currentFrame)
                     {
                        break;
                     }
                  }
                  else
                  {
                     break;
                  }

               }

               if (projectileController.HitBox != null)
               {
                  MoveCollisionInfo collisionInfo = HitBoxesScript.TestCollision(new HitBox[] { projectileController.HitBox }, activeHurtboxesCurrent, hit.hitConfirmType);

                  if (collisionInfo != null)
                  {
                     if (hitChange.hitReceivers.ContainsKey(projectileController.transform))
                     {
                        hitChange.hitReceivers[projectileController.transform] = currentMove.currentFrame;
                     }
                     else
                     {
                        hitChange.hitReceivers.Add(projectileController.transform, currentMove.currentFrame);
                     }
                     projectileController.ProjectileImpact(null, collisionInfo, true);
                     projectileController.DeactivateProjectile();
                  }
               }
            }
         }
      }


   }

   /// <summary>
   /// Sorts knockback into three strengths and returns that tier's effects, or the hit's own
   /// effects when overrideHitEffects is set. For example, with lightHurtLimit 5 and
   /// launcherForceLimit 15, knockback 5 is Weak, 10 is Medium and 15 is Heavy.
   /// </summary>
   public static HitTypeInstance GetHitEffect(Hit hit, float trueKnockback)
   {
      HitStrengh hitStrength;
      if (trueKnockback <= GameplayController.GAMEPLAY_CONFIG.hitOptions.lightHurtLimit)
      {
         hitStrength = HitStrengh.Weak;
      }
      else if (trueKnockback >= GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit)
      {
         hitStrength = HitStrengh.Heavy;
      }
      else
      {
         hitStrength = HitStrengh.Medium;
      }


      // The weak tier's options are the default; Medium and Heavy replace them.
      HitTypeOptions hitTypeOptions = GameplayController.GAMEPLAY_CONFIG.hitOptions.weakHit;
      switch (hitStrength)
      {
         case HitStrengh.Medium:
            hitTypeOptions = GameplayController.GAMEPLAY_CONFIG.hitOptions.mediumHit;
            break;
         case HitStrengh.Heavy:
            hitTypeOptions = GameplayController.GAMEPLAY_CONFIG.hitOptions.heavyHit;
            break;
      }

      HitTypeOptions options = hitTypeOptions;
      if (hit.overrideHitEffects) options = hit.hitEffects;

      HitTypeInstance hitEffects = new HitTypeInstance(options, hitStrength);
      // Overridden effects without a particle prefab borrow the tier's particles, unless spawning
      // is disabled.
      if (!hitEffects.dontSpawnHit && !hitEffects.particleInfo.prefab)
         hitEffects.particleInfo = hitTypeOptions.particleInfo;
      return hitEffects;
   }

   /// <summary>
   /// Picks one of two layered impact sounds for the hit's strength; any other strength falls back
   /// to soundHitPunchS.
   /// </summary>
   private SoundEffect GetHitLayerSound(HitTypeInstance hitType)
   {
      HitOptions options = GameplayController.GAMEPLAY_CONFIG.hitOptions;

      switch (hitType.hitStrength)
      {
         case HitStrengh.Weak:
            return NordevexTools.GetRandom(options.soundHitLayerS, options.soundHitLayerS2);
         case HitStrengh.Medium:
            return NordevexTools.GetRandom(options.soundHitLayerM, options.soundHitLayerM2);
         case HitStrengh.Heavy:
            return NordevexTools.GetRandom(options.soundHitLayerL, options.soundHitLayerL2);
      }

      return options.soundHitPunchS;
   }

   /// <summary>
   /// Knockback this character takes from a hit, from its own damage and weight and the charge
   /// fraction. In rage the result is scaled by inRageTakenKnockbackMultiplier, but never below the
   /// knockback at zero damage. An enraged striker in a non-competitive mode, and electrocution,
   /// each multiply it further.
   /// </summary>
   private Vector2 CalculateKnockback(Hit hit, float knockbackChargePercent, BrawlerCharacter opponent, float forceSign)
   {
      float knockback = hit.CalculateKnockback(Damage, Character.KnockbackWeight, knockbackChargePercent);
      if (InRage)
      {
         float mindKnockback = hit.CalculateKnockback(0, Character.KnockbackWeight, knockbackChargePercent);
         knockback = Mathf.Max(mindKnockback, knockback*GameplayController.GAMEPLAY_CONFIG.rageOptions.inRageTakenKnockbackMultiplier);
      }

      if (opponent.Controller.InRage && !Singleton<MenuSelections>.Instance.GameModeSettings.isCompetitive)
      {
         knockback *= GameplayController.GAMEPLAY_CONFIG.rageOptions.inRageInflictedKnockbackMultiplier;
      }

      if (Electrocuted)
      {
         knockback *= GameplayController.GAMEPLAY_CONFIG.hitOptions.electrocuteKnockbackMultiplier;
      }

      Vector2 nFinalForce = Vector2.right;

      // Position-relative knockback points from the striking character toward this one and returns
      // early, so forceSign is not applied to it.
      if (hit.knockbackForce.directionRelativeToCharacterPositions)
      {
         nFinalForce = (Character.Movement.CurrentPosition - opponent.Movement.CurrentPosition).normalized;
         nFinalForce *= knockback;
         return nFinalForce;
      }
      else if (hit.knockbackForce.useBlackMagicAngle)
      {
         // On the ground, the min or max angle is chosen by whether knockback is under
         // magicAngleForceLimit; in the air, the air angle is used. The angle rotates the
         // rightward unit vector, and forceSign later mirrors x.
         float angle = 0;
         if (Character.Movement.State.IsGrounded)
         {
            if (knockback < GameplayController.GAMEPLAY_CONFIG.hitOptions.magicAngleForceLimit)
            {
               angle = hit.knockbackForce.blackMagicMinAngle;
            }
            else
            {
               angle = hit.knockbackForce.blackMagicMaxAngle;
            }
         }
         else
         {
            angle = hit.knockbackForce.blackMagicAngleAir;
         }
         nFinalForce = nFinalForce.Rotated(angle * Mathf.Deg2Rad);
      }
      else
      {
         nFinalForce = hit.knockbackForce.direction.normalized;
      }

      nFinalForce *= knockback;
      // forceSign mirrors only x; for example, direction (0.6, 0.8) with knockback 20 and
      // forceSign -1 gives (-12, 16).
      Vector2 knockbackForce = new Vector2(nFinalForce.x * forceSign, nFinalForce.y);
      return knockbackForce;
   }

   /// <summary>
   /// Counts queued hits with the same move name and the same activeFramesBegin, so different hits
   /// of one move are counted separately. A hit without OwnerMove counts 0.
   /// </summary>
   private int StaleMoveCount(Hit hit)
   {
      int ret = 0;
      if (hit.OwnerMove != null)
      {

         foreach (Hit staleMove in staleMoveHits)
         {
            if (staleMove.OwnerMove != null && staleMove.OwnerMove.moveName == hit.OwnerMove.moveName &&
                (staleMove.activeFramesBegin == hit.activeFramesBegin))
            {

               ret++;
            }
         }
      }

      return ret;
   }

   /// <summary>
   /// The stale multiplier is 1 + (count - 1) × staleMoveRageIntakeMultiplier. GetHit caches the
   /// hit first, so a first landing counts itself once and gets 1. For example, a third landing
   /// with a setting of 0.25 gives 1.5, and damage 12 with damageTakenMultiplier 0.5 then adds 9
   /// rage. A hit without OwnerMove counts 0, which gives 1 minus the setting.
   /// </summary>
   public void AddRageWhenTakingDamage(float damage, Hit hit)
   {
      float staleMultiplier = 1f;
      if (GameplayController.GAMEPLAY_CONFIG.rageOptions.staleMoveRageIntakeMultiplier > 0)
      {
         staleMultiplier +=
            (StaleMoveCount(hit) - 1) * GameplayController.GAMEPLAY_CONFIG.rageOptions.staleMoveRageIntakeMultiplier;
      }
      AddRage(Mathf.RoundToInt(damage * GameplayController.GAMEPLAY_CONFIG.rageOptions.damageTakenMultiplier * staleMultiplier));
   }

   /// <summary>
   /// Electrocution needs a known source; the length GetElectrocuted returns drives the blink
   /// effect.
   /// </summary>
   public void SetElectrocutedEffect(BrawlerCharacter electrocuter, float electricEffectLength)
   {
      if (electrocuter != null)
      {
         float length = GetElectrocuted(electricEffectLength, electrocuter.Controller);
         Character.CharacterMaterialFX.BlinkElectrocuted(length);
      }
   }

   /// <summary>
   /// Queues a strike with this character as victim; no knockback or damage is worked out here. The
   /// achievement check runs as soon as the hit is registered.
   /// </summary>
   public void RegisterHit(Hit hit, MoveCollisionInfo collisionInfo, BrawlerCharacter opponent)
   {
      registeredHits.Add(new RegisteredHit(){hit = hit, collisionInfo = collisionInfo, opponent = opponent});
      AchievementsManager.CheckCharacterHit(Character, opponent);
   }

   /// <summary>
   /// Applies a received hit, which CanBeHit can reject outright. The striking character is
   /// notified and status effects are applied first. Then, unless the current move overrides hit
   /// animations, knockback, damage, rage, freeze frames, hurt animation and stun are worked out.
   /// OnHit is raised in both cases. For projectile hits opponent is null, and projectileController
   /// is used in its place.
   /// </summary>
   public void GetHit(Hit hit, MoveCollisionInfo collisionInfo, BrawlerCharacter opponent, ProjectileController projectileController)
   {
      if (GameplayController.DEBUG.enableDebugLogs)
      {
         Debug.Break();
      }
      bool wasFrozenBeforeHit;
      // A rejected hit changes nothing, not even lastNonCharacterHitOwner, and OnHit is not
      // raised.
      if (GameplayController.Instance.CanBeHit(this.Character, out wasFrozenBeforeHit) == false)
      {
         return;
      }

      if (opponent)
      {
         opponent.OnHit(this, hit, collisionInfo);
      }
      switch (hit.hitTypeDetail)
      {
         case HitTypeDetail.Electric:
            // Electric hits credit the striking character, or the projectile owner for projectile
            // hits.
            BrawlerCharacter electricOwner = opponent ?? projectileController.Owner;
            SetElectrocutedEffect(electricOwner, hit.electricEffectLength);
            break;
         case HitTypeDetail.Poison:
            Character.PoisonCharacter(hit.poisonLength, hit.poisonDPS);
            break;
      }

      // Cached before rage is added below, so StaleMoveCount includes this hit.
      CacheStaleHit(hit);

      // A character frozen before this hit is unfrozen before the new freeze data is added.
      if (wasFrozenBeforeHit)
      {
         GameplayController.Instance.UnfreezeCharacter(Character);
      }

      // Timestamp for CanLedgeGrab's post-hit timeout.
      LastHitData.atTime = GameplayController.Instance.GameplayTime;
      CalculatePullIn(hit, opponent);
      LastHitData.hit = hit;
      LastHitData.lastHitWasProjectile = projectileController != null;
      Character.ClearCachedSpecialMoves();

      // A move with hitAnimationOverride keeps running, and no knockback, damage, rage, stun or
      // hurt animation is applied.
      if (!Character.CurrentMove.Move || !Character.CurrentMove.hitAnimationOverride)
      {
         BasicMoveInfo hurtBasicMove;
         Vector2 opponentCounterForce = Vector2.zero;

         // Recoil for the striking character from hit.appliedForce, mirrored by that character's
         // facing; it is applied after or instead of the freeze below.
         if (opponent && hit.appliedForce != null && hit.appliedForce.magnitude > 0f)
         {
            opponent.ResetForces(true, true);
            Vector3 forcey = hit.appliedForce.direction.normalized * hit.appliedForce.magnitude;
            forcey.x *= opponent.DirectionSign;
            opponentCounterForce = forcey;
         }

         Character.ResetForces(true, true);
         // Hits that disable the hurt animation cut the current basic move only in one case: a
         // grounded jump that has not reached its apex or started landing. Otherwise the basic
         // move is always ended.
         if (hit.hitEffects != null && hit.hitEffects.disableHurtAnimation)
         {
            if (Character.BehaviourState.IsJumping && !Character.BehaviourState.IsLanding &&
                Character.Movement.State.IsGrounded && !Character.Movement.State.AirApexReached)
            {
               Character.MovesHelper.KillCurrentBasicMove(false);
            }
         }
         else
         {
            Character.MovesHelper.KillCurrentBasicMove(false);
         }

         // The knockback's x follows the striking character's facing, or a side the projectile
         // works out; with neither, the sign stays 1.
         float forceSign = 1f;
         if (opponent != null)
            forceSign = opponent.DirectionSign;
         else if (projectileController != null)
            forceSign = projectileController.GetHitForceSign(Character);
         float knockbackChargePercent = GetChargePercent(hit, opponent);
         BrawlerCharacter owner = (opponent == null ? projectileController.Owner : opponent);
         // The striking character or projectile owner is passed so its rage state can scale the
         // knockback; the game mode may then reshape the result.
         Vector2 knockback = CalculateKnockback(hit, knockbackChargePercent, owner, forceSign);

         //This allows us to change the effects of the knockback based on the game mode

         knockback = GameModeHandler.Instance.GM.ModulateKnockBack(knockback, hit, owner, Character);

         // Any real knockback wipes buffered jumps, stored moves and the current move.
         if (knockback != Vector2.zero)
         {
            ClearJumpCache();
            Character.ClearStoredMoves();
            Character.KillCurrentMove(null, false);
         }

         if (projectileController)
         {
            // Projectile knockback is scaled by knockBackDetorationPercent after the game-mode
            // adjustment.
            knockback *= hit.knockBackDetorationPercent;
         }
         if (opponent && opponent.CurrentMove.Move && opponent.CurrentMove.CustomMoveLogic != null)
         {
            opponent.CurrentMove.CustomMoveLogic.OnMoveHitConfirm(opponent.CurrentMove, hit, Character, collisionInfo);
         }

         // The game mode picks effects from the final knockback length. Particles spawn only when
         // a character struck, at the contact point when there is one.
         HitTypeInstance hitEffects = GameModeHandler.Instance.CurrentGameMode.GetHitEffect(hit, knockback.magnitude, opponent);
         
         if (opponent != null)
         {
            if (hit.hitConfirmType == HitConfirmType.Hit && collisionInfo != null)
            {
               // The striking character counts as mirrored for particle orientation when its
               // DirectionSign is negative.
               SpawnHitParticles(hitEffects, collisionInfo.position, opponent.Movement.CurrentPosition, (opponent.DirectionSign < 0));
            }
            else
            {
               SpawnHitParticles(hitEffects, Character.Movement.CurrentPosition,
                  opponent.Movement.CurrentPosition, false);
            }
         }

         SoundEffect hitSound = GameModeHandler.Instance.GetHitSound(opponent, hitEffects, hit);

         if (hitSound != null)
         {
            if (Singleton<AudioManager>.Instance)
            {
               Singleton<AudioManager>.Instance.PlayCharacterSound(Character, hitSound);
               SoundEffect hitLayerSound = GetHitLayerSound(hitEffects);

               if (hitLayerSound != null)
               {
                  if (Singleton<AudioManager>.Instance)
                     Singleton<AudioManager>.Instance.PlayCharacterSound(Character, hitLayerSound,
                        GameplayController.GAMEPLAY_CONFIG.hitOptions.hitLayersAudioOutput);
               }
            }
         }

         // The hurt animation depends on the hit's authored angle, the final knockback length, and
         // whether the authored force points up (1) or down (-1).
         hurtBasicMove = GetHurtBasicMove(hit.knockbackForce.angle, knockback.magnitude, (hit.knockbackForce.GetForceOnY >= 0 ? 1 : -1), Character);
         float damage = ComputeDamage(hit, knockbackChargePercent);
         // In the OverPowered single-player mode, damage taken by AI characters is multiplied by
         // the mode's damage setting.
         if (Singleton<SinglePlayerManager>.Instance.IsPlayingMode(SinglePlayerModeType.OverPowered) && Player.PlayerSetup.ControlledBy == CharacterControllerType.AI)
         {
            damage *= Singleton<SinglePlayerManager>.Instance.CONFIG.OP_Damage_Miltiplier;
         }
         LastHitData.knockback = knockback;
         LastHitData.knockbackMagnitude = knockback.magnitude;
         LastHitData.damage = damage;
         // While enraged, damage drains rage instead of adding damage percent and rage; the
         // striking side gains rage either way.
         if (InRage)
         {
            RemoveRage(damage, true);
         }
         else
         {
            ApplyDamage(damage);
            if (projectileController != null && projectileController is IceFreezeProjectile)
            {
               // Freeze projectiles feed a fixed 8 into rage intake instead of their damage.
               AddRageWhenTakingDamage(RAGE_INTAKE_FOR_GETTING_FROZEN, hit);
            }
            else
            {
               AddRageWhenTakingDamage(damage, hit);
            }
         }

         AddRageToOpponent(opponent, projectileController, damage);

         if (GameplayController.Instance.MatchReplay == null || GameplayController.Instance.MatchReplay.IsRecording)
         {
            // Rumble strength grows with knockback up to 30; for example, 15 gives the midpoint
            // between min and max, and Mathf.Lerp clamps anything larger to max. The first
            // argument is the x of the knockback direction.
            float force = Mathf.Lerp(GameplayController.GAMEPLAY_CONFIG.rumbleOptions.hitRumbleForceMin,
               GameplayController.GAMEPLAY_CONFIG.rumbleOptions.hitRumbleForceMax, LastHitData.knockbackMagnitude / 30f);
            Input.VibrateController(knockback.normalized.x, force,
               GameplayController.GAMEPLAY_CONFIG.rumbleOptions.hitRumbleLength);
         }

         // A victim about to play a hurt animation turns by the knockback's x, or toward the
         // source when the knockback is nearly vertical.
         if (hurtBasicMove != null && !hitEffects.disableHurtAnimation)
         {
            if (opponent)
            {
               TurnCharacterBasedOnhitForce(knockback, opponent.Movement.CurrentPosition);
            }
            else if (projectileController)
            {
               TurnCharacterBasedOnhitForce(knockback, projectileController.Owner.Movement.CurrentPosition);
            }
         }
         
         // Records whom to credit for a knockout, and with which move.
         if (opponent != null)
         {
            _lastOpponentHitBy = opponent;
            if (opponent.CurrentMove.Move != null)
            {
               _lastHitMoveName = opponent.CurrentMove.Move.moveName;
            }
            else
            {
               _lastHitMoveName = null;
            }
            _lastHitWasProjectile = false;
         }
         else
         {
            _lastOpponentHitBy = projectileController.Owner;
            _lastHitWasProjectile = true;
            _lastHitMoveName = null;
         }

         if (opponent)
         {
            // Tells the striking character's move that it connected.
            opponent.CurrentMove.hitConfirm = true;
         }

         int frozenFrames = 0;
         if (knockback != Vector2.zero || opponentCounterForce != Vector2.zero)
         {
            // Freeze applies unless the striking move is a combo breaker, and criteria1 is false
            // only for the face-bounce hurt move. With freeze and criteria1 both true, the
            // knockback is handed to the freeze data; otherwise knockback and recoil are applied
            // now. So a combo breaker launches with no freeze, and a face bounce gets freeze time
            // with zero stored victim force plus immediate knockback.
            bool applyFinalForceAfterFreeze =
               !opponent || !opponent.CurrentMove.Move || !opponent.CurrentMove.Move.comboBreaker;
            bool criteria1 = hurtBasicMove != Character.MovesHelper.BasicMoves.bm_hurtKnockbackDownFaceBounce;
            if (applyFinalForceAfterFreeze)
            {

               frozenFrames = ApplyFreezeTime(hit, knockbackChargePercent, opponent, projectileController,
                  opponentCounterForce, knockback, criteria1);
            }

            if (!criteria1 || !applyFinalForceAfterFreeze)
            {

               if (opponent)
               {
                  opponent.AddGlobalForce(opponentCounterForce);
               }
               AddHitForce(knockback);
            }

         }

         if (hurtBasicMove != null)
         {
            // Starting the hurt animation resets jump state and leaves at least one jump
            // available.
            if (!hit.overrideHitEffects || !hit.hitEffects.disableHurtAnimation)
            {
               Character.BehaviourState.ResetJumpVariables();
               if (Character.BehaviourState.AvailableJumps == 0)
               {
                  Character.BehaviourState.AvailableJumps++;
               }
               Character.Movement.State.AirApexReached = false;
               Character.MovesHelper.Hurt_Start(hurtBasicMove);
            }
            Character.CastAnimationEffects();
            if (GameplayController.GAMEPLAY_CONFIG.hitOptions.shakeCamOnHit)
            {
               GameplayController.Instance.ShakeCamera(knockback, false, frozenFrames);
            }

         }
         // Hit.StunTime gives frames, which are turned into seconds at one input step each; for
         // example, 20 frames at 1/60 s is about 0.33 s.
         SetStunTime(Hit.StunTime(knockback.magnitude, hit.overrideStunTimeMultiplier) * GameplayController.InputDeltaTime);
         // The hit readout shows with the debug option, or in practice with its damage option.
         bool showHitInfo = GameplayController.DEBUG.showHitInfo || (Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice && GameSettings.CurrentSettings.PracticeSettings.displayDamageDone);
         UIManager.Instance.uiGameplayManager.ToggleHitInfoForPlayer((int)Player.index, showHitInfo);
         if (showHitInfo)
         {
            // The readout shows authored and final knockback, the knockback's angle from right,
            // stun time in seconds, freeze frames and damage.
            GameplayController.Instance.ShowHitInfo((int)Player.index, hit.knockbackForce.magnitude, knockback.magnitude, Vector2.Angle(Vector2.right, knockback), StunTime, frozenFrames, damage);
         }
         
         // An airborne victim knocked within meteorCancelAngle of straight down is flagged as a
         // meteor smash, which ResolveMove and JumpStart can cancel.
         if (StunTime>0 && opponent && !Character.Movement.State.IsGrounded)
         {
            float ang = Vector2.Angle(knockback, Vector2.down);
            if (ang < GameplayController.GAMEPLAY_CONFIG.physicsOptions.meteorCancelAngle)
            {
               Character.BehaviourState.IsMeteorSmash = true;
            }
         }
         _enableJumpOnStun = true;
         if (_lastOpponentHitBy)
         {
            // Credits the hit to the recorded striker, who is the projectile owner for projectile
            // hits.
            _lastOpponentHitBy.Controller.statistics.playerStats.IncrementTotalHitCount();
         }
      }

      // Cleared for every accepted hit, whether or not the reaction block ran.
      lastNonCharacterHitOwner = null;

      // For projectile hits the event names the projectile owner, and fires only when one exists.
      if (OnHit != null)
      {
         if (opponent != null)
         {
            OnHit(Character, opponent);
         }
         else if (projectileController.Owner != null)
         {
            OnHit(Character, projectileController.Owner);
         }
      }
   }

   /// <summary>
   /// Does nothing when stale scaling is off. At most one old entry is dropped per call before
   /// adding, so the queue holds at most four. A Hit with reHitRate above 0 is added only while it
   /// is not already queued; other hits are added every time.
   /// </summary>
   public void CacheStaleHit(Hit hit)
   {
      if (GameplayController.GAMEPLAY_CONFIG.rageOptions.staleMoveRageIntakeMultiplier <= 0f)
      {
         return;
      }

      if (staleMoveHits.Count > 3)
      {
         staleMoveHits.Dequeue();
      }

      if (hit.reHitRate > 0)
      {
         if (!staleMoveHits.Contains(hit))
         {
            staleMoveHits.Enqueue(hit);
         }
      }
      else
      {
         staleMoveHits.Enqueue(hit);
      }
   }

   /// <summary>
   /// The striking character gains rage from the damage dealt, or the projectile owner does for
   /// projectile hits.
   /// </summary>
   private static void AddRageToOpponent(BrawlerCharacter opponent, ProjectileController projectileController, float damage)
   {
      var ragaAmount = Mathf.RoundToInt(damage * GameplayController.GAMEPLAY_CONFIG.rageOptions.damageGiveMultiplier);
      if (opponent != null)
      {
         opponent.Controller.AddRage(ragaAmount);
      }
      else
      {
         projectileController.Owner.Controller.AddRage(ragaAmount);
      }
   }

   /// <summary>
   /// Fraction of a charged hit's power: endedFrame / totalFrames from the ChargeFrameInfo
   /// forwarded to the hitting character's current move, capped at 1. For example, 15 of 30 frames
   /// gives 0.5. ChargeMoveData is tried first, then ContinueWithCurrentFrameAndCharge, each taken
   /// with GetAndRemove. Uncharged hits, a null character or missing data return 1, the last with
   /// an error log.
   /// </summary>
   public static  float           GetChargePercent(Hit hit, BrawlerCharacter bc)
   {
      float ret = 1f;
      if (hit != null && hit.knockbackForce != null && hit.knockbackForce.useCharge && bc!=null && bc.CurrentMove != null)
      {
         ForwardDataComposite forwardDataComposite = bc.CurrentMove.forwardedData;

         if (forwardDataComposite != null)
         {
            ChargeFrameInfo frameInfo = null;
            var component = forwardDataComposite.GetAndRemove(ForwardDataMode.ChargeMoveData);
            if (component != null && component is ChargeFrameInfo)
            {
               frameInfo = (ChargeFrameInfo)component;
            }
            else
            {
               var component2 = forwardDataComposite.GetAndRemove(ForwardDataMode.ContinueWithCurrentFrameAndCharge);
               if (component2 != null && component2 is ChargeFrameInfo)
               {
                  frameInfo = (ChargeFrameInfo)component2;
               }
            }

            if (frameInfo != null && frameInfo.totalFrames > 0)
            {
               ret = ((float)frameInfo.endedFrame) / ((float)frameInfo.totalFrames);
            }
            else
            {
               Debug.LogError("Move with charge hit but no chargeMove available from previous move: " +
                              hit.OwnerMove.moveName);
            }
         }
         else
         {

            Debug.LogError("Move with charge hit but no forwarded data available - no prev move available: " + hit + (hit != null && hit.OwnerMove != null  ? hit.OwnerMove.moveName : "Move or Owner NULL"));
         }
      }

      if (ret > 1f)
      {
         ret = 1f;
      }

      return ret;
   }



   /// <summary>
   /// Registers freeze frames for both sides. The striking character, unless already frozen, gets
   /// frozenFrames + 2 with its recoil. The victim gets frozenFrames with finalForce, which is the
   /// knockback only when addForceAfterFreeze is true. The return value feeds the camera shake and
   /// the hit readout.
   /// </summary>
   private int ApplyFreezeTime(Hit hit, float chargePercent, BrawlerCharacter opponent, ProjectileController projectileController, Vector3 opponentSelfAppliedForce, Vector2 knockBackForce, bool addForceAfterFreeze)
   {
      int frozenFrames = GameModeHandler.Instance.GetFreezeFrames(hit, knockBackForce, chargePercent);
      Vector2 finalForce = Vector2.zero;
      if (addForceAfterFreeze)
      {
         finalForce = knockBackForce;
      }

      if (opponent && !GameplayController.Instance.IsFrozen(opponent, true))
      {
         GameplayController.Instance.AddFreezeData(new FrameFreezeData(opponent, null, null, opponentSelfAppliedForce,
            frozenFrames + 2, 0, true,
            null));

      }

      GameplayController.Instance.AddFreezeData(new FrameFreezeData(Character, opponent, projectileController, finalForce, frozenFrames, 2, false, null));
      return frozenFrames;
   }

   /// <summary>
   /// Victim-side pull toward the striking character. activePullIn is cleared on every hit from a
   /// character and set only when both body parts are named. The target is this character's
   /// position plus (the striker's characterBodyPart minus its own enemyBodyPart), with z zeroed;
   /// with forceStand, y is zeroed too and the character is forced grounded.
   /// </summary>
   private void CalculatePullIn(Hit hit, BrawlerCharacter opponent)
   {
      if (opponent != null)
      {
         activePullIn = null;
         if (hit.pullEnemyIn.enemyBodyPart != BodyPart.none &&
             hit.pullEnemyIn.characterBodyPart != BodyPart.none)
         {
            Vector3 padding = Character.HitBoxesScript.GetBodyPartPosition(hit.pullEnemyIn.enemyBodyPart);
            if (padding!=Vector3.zero)
            {
               
            activePullIn = new PullIn();
            activePullIn.position = transform.position +
                                    (opponent.HitBoxesScript 
                                        .GetBodyPartPosition(hit.pullEnemyIn.characterBodyPart) - padding);
            activePullIn.speed = hit.pullEnemyIn.speed;
            activePullIn.forceStand = hit.pullEnemyIn.forceStand;
            activePullIn.position.z = 0f;
            if (hit.pullEnemyIn.forceStand)
            {
               activePullIn.position.y = 0f;
               Character.Movement.ForceGrounded();
            }
            }
         }
      }
   }

   /// <summary>
   /// Angle between the striker-to-victim vector and right: a victim level and to the right gives
   /// 0, straight above gives 90. A mirrored striker measures from the other side (180 minus the
   /// angle), and a victim below the striker gets a negative angle.
   /// </summary>
   private void SpawnHitParticles(HitTypeInstance hitEffects, Vector3 collisionPosition, Vector3 opponentPos, bool opponentMirrored)
   {
      if (hitEffects.particleInfo.prefab != null)
      {
         collisionPosition.z = 0f;
         float angle = 0f;
         if (hitEffects.orientToHitDirection)
         {
            float ang = Vector3.Angle(Character.Movement.CurrentPosition - opponentPos, Vector3.right);
            if (opponentMirrored)
            {
               ang = Mathf.Abs(180f - ang);
            }

            if (Character.Movement.CurrentPosition.y < opponentPos.y)
            {
               ang *= -1f;
            }

            angle = ang;
         }

         Singleton<ParticleEffectsHelper>.Instance.PlayParticleEffect(collisionPosition, hitEffects.particleInfo,
            opponentMirrored, angle);
      }
   }

   /// <summary>
   /// Stun frames from knockback: floor(k × 0.406 / 0.23) - 1; for example, knockback 10 gives
   /// floor(17.65) - 1 = 16.
   /// </summary>
   private int CalculateStunTime(float knockBackForce)
   {
      return Mathf.FloorToInt(knockBackForce * 0.406f / 0.23f) - 1;
   }

   /// <summary>
   /// Zero base damage returns at once without counting toward the combo. Charged hits interpolate
   /// from baseDamage to maxDamage; for example, base 8 and max 20 at charge 0.5 give 14. Negative
   /// results become 0 but still count as a combo hit.
   /// </summary>
   float ComputeDamage(Hit hit, float chargePercent)
   {
      float finalDamage = 0;
      float damage = hit.baseDamage;
      if (damage == 0) return damage;
      if (hit.knockbackForce.useCharge)
      {
         damage = hit.baseDamage + (hit.maxDamage - hit.baseDamage) * chargePercent;
      }
      finalDamage = damage;
      if (finalDamage < 0)
      {
         finalDamage = 0;
      }
      comboDamage += finalDamage;
      comboHits++;
      return finalDamage;
   }

   /// <summary>
   /// Armor feedback for a strike on a hidden hitbox. Nothing plays during the bounce, laying and
   /// stand-up basic moves. Otherwise particles and OnHitWhileInvincible fire at most once per 6
   /// GameplayFrames; for example, after frame 100 the next can come at 106.
   /// </summary>
   public void GetHitWhenInvincible()
   {
      if (Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_bounceOnBack
          || Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_bounceOnBelly
          || Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_bounceLight
          || Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_layingOnGround
          || Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_standUp
          || Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_standUpReverse)
      {
         return;
      }
      if (GameplayController.Instance.GameplayFrame - lastInvincibilityAtFrame > 5)
      {
         Singleton<ParticleEffectsHelper>.Instance.PlayParticleEffect(Character,
            GameplayController.GAMEPLAY_CONFIG.hitOptions.armoredHit.particleInfo);
         lastInvincibilityAtFrame = GameplayController.Instance.GameplayFrame;
         OnHitWhileInvincible?.Invoke();
      }
   }

   /// <summary>
   /// Hurt basic move for a hit, by strength and by whether the victim is grounded. Within 45° of
   /// 270 counts as downward, and within 20° of 90 (10° for medium hits) as upward. Light hits give
   /// down, up or plain light, or up or light air when airborne. Grounded heavy and medium hits
   /// give a face bounce when downward, else launcher or knockback, and medium upward hits spin.
   /// Airborne heavy and medium hits give the launcher loop unless the force points down while
   /// already hurt-falling; then the result is null and no hurt animation starts.
   /// </summary>
   public static BasicMoveInfo GetHurtBasicMove(float hitAngle, float knockbackMagnitude, int vertialDirection, BrawlerCharacter character)
   {
      if (GameplayController.DEBUG.enableDebugLogs)
      {
         Debug.LogError("hitAngle: " + hitAngle);
      }

      if (knockbackMagnitude < GameplayController.GAMEPLAY_CONFIG.hitOptions.lightHurtLimit)
      {
         if (character.Movement.State.IsGrounded)
         {
            if (Mathf.Abs(270 - hitAngle) <= 45f)
            {
               return character.MovesHelper.BasicMoves.bm_hurtLightDown;
            }
            if (Mathf.Abs(90 - hitAngle) <= 20f)
            {
               return character.MovesHelper.BasicMoves.bm_hurtLightUp;
            }

            return character.MovesHelper.BasicMoves.bm_hurtLight;
         }
         else
         {
            if (Mathf.Abs(90 - hitAngle) <= 20f)
            {
               return character.MovesHelper.BasicMoves.bm_hurtLightUp;

            }

            return character.MovesHelper.BasicMoves.bm_hurtLightAir;
         }
      }

      if (knockbackMagnitude >= GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit)
      {

         if (character.Movement.State.IsGrounded)
         {
            if (Mathf.Abs(270 - hitAngle) <= 45f)
            {
               return character.MovesHelper.BasicMoves.bm_hurtKnockbackDownFaceBounce;
            }
            else
            {
               return character.MovesHelper.BasicMoves.bm_hurtKnockbackLauncher;
            }

         }
         else
         {
            if (vertialDirection >= 0 || !character.MovesHelper.HurtFalling)
            {
               return character.MovesHelper.BasicMoves.bm_hurtKnockbackLauncherLoop;
            }
         }
      }
      else
      {
         if (Mathf.Abs(90 - hitAngle) <= 10f)
         {
            return character.MovesHelper.BasicMoves.bm_hurtKnockbackUpSpin;
         }

         if (character.Movement.State.IsGrounded)
         {
            if (Mathf.Abs(270 - hitAngle) <= 45f)
            {
               return character.MovesHelper.BasicMoves.bm_hurtKnockbackDownFaceBounce;
            }
            else
            {
               return character.MovesHelper.BasicMoves.bm_hurtKnockback;
            }
         }

         else
         {
            if (vertialDirection >= 0 || !character.MovesHelper.HurtFalling)
            {
               return character.MovesHelper.BasicMoves.bm_hurtKnockbackLauncherLoop;
            }


         }
      }

      return null;
   }

   /// <summary>
   /// Light-hurt variant with a 90° downward window: on the ground, angles from 180 to 360 pick
   /// light down first, then within 20° of 90 light up.
   /// </summary>
   private BasicMoveInfo GetLightHurtBasicMove(float hitAngle)
   {
      if (GameplayController.DEBUG.enableDebugLogs)
      {
         Debug.LogError("hitAngle: " + hitAngle);
      }

      if (Character.Movement.State.IsGrounded)
      {
         if (Mathf.Abs(270 - hitAngle) <= 90)
         {
            return Character.MovesHelper.BasicMoves.bm_hurtLightDown;
         }
         if (Mathf.Abs(90 - hitAngle) <= 20)
         {
            return Character.MovesHelper.BasicMoves.bm_hurtLightUp;
         }

         return Character.MovesHelper.BasicMoves.bm_hurtLight;
      }

      if (Mathf.Abs(90 - hitAngle) <= 20f)
      {
         return Character.MovesHelper.BasicMoves.bm_hurtLightUp;

      }

      return Character.MovesHelper.BasicMoves.bm_hurtLightAir;
   }

   /// <summary>
   /// Momentum, existing forces and jump variables are cleared first, so the knockback replaces the
   /// current motion instead of adding to it.
   /// </summary>
   public void AddHitForce(Vector2 force)
   {
      Character.Movement.ResetMomentum();
      Character.ResetForces(true, true);
      Character.Movement.ResetJumpVars();
      Character.AddHitForce(force);
   }

   /// <summary>
   /// With compensation, the magnitude gains dot(direction, down) × gravity: 1 × gravity for
   /// straight down, -1 × gravity for straight up, and 0 for horizontal.
   /// </summary>
   public void AddHitForce(Vector2 forceDirection, float forceMagnitude, bool compensateForVariableInputDirection = false)
   {

      if (compensateForVariableInputDirection)
      {
         float dotDown = Vector2.Dot(forceDirection.normalized, Vector2.down);
         forceMagnitude += dotDown * GameplayController.GAMEPLAY_CONFIG.gravity;
         AddHitForce(forceDirection*forceMagnitude);
      }
      else
      {
         AddHitForce(forceDirection*forceMagnitude);
      }


   }

   /// <summary>
   /// Flips the victim when the knockback's x points the way it faces, so it ends up facing against
   /// the push. When |x| is no more than 0.00019, it turns to face the source position instead.
   /// </summary>
   private void TurnCharacterBasedOnhitForce(Vector2 force, Vector2 opponentPos)
   {
      if (((force.x < -0.00019f && !Character.IsFacingRight) || (force.x > 0.00019f && Character.IsFacingRight)))
      {
         Character.Flip();
      }
      else if (force.x >= -0.00019f && force.x <= 0.00019f)
      {
         TurnCharacterTowardsOpponent(opponentPos);
      }
   }

   private void TurnCharacterTowardOpponent(BrawlerCharacter opponent)
   {
      TurnCharacterTowardsOpponent(opponent.Movement.CurrentPosition);
   }

   private void TurnCharacterTowardOpponent(ProjectileController opponent)
   {
      TurnCharacterTowardsOpponent(opponent.CurrentPosition);
   }

   /// <summary>
   /// Flips only when the position lies behind the current facing; an equal x never flips.
   /// </summary>
   private void TurnCharacterTowardsOpponent(Vector2 oppPos)
   {
      if ((oppPos.x < Character.Movement.CurrentPosition.x && Character.IsFacingRight) ||
          (oppPos.x > Character.Movement.CurrentPosition.x && !Character.IsFacingRight))
      {
         Character.Flip();
      }
   }

   /// <summary>
   /// Rejects further hits once comboHits has reached comboOptions.maxCombo; ReleaseStun and
   /// ResetCharacterFallout reset the counter.
   /// </summary>
   public bool ValidateHit(Hit hit)
   {
      if (comboHits >= GameplayController.GAMEPLAY_CONFIG.comboOptions.maxCombo)
      {
         return false;
      }

      return true;
   }

   /// <summary>
   /// Opens cancel windows. Inside a link's frame window, a condition that is met marks that link
   /// and the whole move as cancelable. On ClampForever moves, a link whose window ends at the last
   /// frame stays open past its end. Leaving a window clears only that link's flag;
   /// CurrentMove.cancelable stays set.
   /// </summary>
   private void CheckFrameLinks(CurrentMoveInfo currentMove)
   {
         for (int i = 0, iMax = currentMove.Move.frameLinks.Length; i < iMax; i++)
         {
            FrameLink itFrameLink = currentMove.Move.frameLinks[i];
            if (currentMove.currentFrame >= itFrameLink.activeFramesBegins && (currentMove.currentFrame <= itFrameLink.activeFramesEnds || (currentMove.Move.wrapMode == AnimationWrapMode.ClampForever && itFrameLink.activeFramesEnds == currentMove.totalFrames-1)))
            {
               // Strike links need linkType Strike, the onStrike flag and a landed strike; block
               // and parry links open on their flags whatever the linkType.
               if ((itFrameLink.linkType == LinkType.Strike && (currentMove.hitConfirmOnStrike && itFrameLink.onStrike)) ||
                   (currentMove.hitConfirmOnBlock && itFrameLink.onBlock) ||
                   (currentMove.hitConfirmOnParry && itFrameLink.onParry))
               {
                  currentMove.frameLinksCancelable[i] = true;
                  currentMove.cancelable = true;
               }
               else if (itFrameLink.linkType == LinkType.DummyPointDistance)
               {
                  // Distance links compare squared distances between the grab point and the held
                  // victim, which avoids a square root.
                  HitBox dummyPoint = Character.HitBoxesScript.GetHitbox(BodyPart.grabPointVictim);
                  if (dummyPoint != null && Vector3.SqrMagnitude(dummyPoint.position.position - GrabVictim.Movement.CurrentPosition) < itFrameLink.maxDistanceToDummy*itFrameLink.maxDistanceToDummy)
                  {
                     currentMove.frameLinksCancelable[i] = true;
                     currentMove.cancelable = true;
                  }
               }
               else if (itFrameLink.linkType == LinkType.CustomScriptCondition)
               {
                  if (currentMove.CustomMoveLogic != null && currentMove.CustomMoveLogic.CustomMoveLinkCondition(currentMove, itFrameLink))
                  {
                     currentMove.frameLinksCancelable[i] = true;
                     currentMove.cancelable = true;
                  }
               }
               else if (itFrameLink.linkType == LinkType.NoConditions)
               {
                  currentMove.frameLinksCancelable[i] = true;
                  currentMove.cancelable = true;
               }
            }
            else
            {
               currentMove.frameLinksCancelable[i] = false;
            }
         }
      

   }

   /// <summary>
   /// Invincibility windows are half-open: active from activeFramesBegin up to, but not including,
   /// activeFramesEnds. Full invincibility toggles the whole character; otherwise the listed
   /// body-part hitboxes are hidden. The release call repeats on every frame from activeFramesEnds
   /// on.
   /// </summary>
   private void CheckInviciblyBodyParts(CurrentMoveInfo currentMove)
   {
      if (currentMove.Move.invincibleBodyParts.Length > 0)
      {
         for (int i = 0, iMax = currentMove.Move.invincibleBodyParts.Length; i < iMax; i++)
         {
            InvincibleBodyParts invincibleBodyParts = currentMove.Move.invincibleBodyParts[i];
            if(currentMove.currentFrame >= invincibleBodyParts.activeFramesBegin && currentMove.currentFrame < invincibleBodyParts.activeFramesEnds)
            {
               if (invincibleBodyParts.completelyInvincible)
                  Character.SetInvincibleState(true);
               else
                  Character.HitBoxesScript.HideHitBoxes(invincibleBodyParts.bodyParts, true);
            }

            if (currentMove.currentFrame >= invincibleBodyParts.activeFramesEnds)
            {
               if (invincibleBodyParts.completelyInvincible)
                  Character.SetInvincibleState(false);
               else
                  Character.HitBoxesScript.HideHitBoxes(invincibleBodyParts.bodyParts, false);
            }
         }
      }
   }

   /// <summary>
   /// Equipped gear is hidden while any disableGears window [begin, end) covers the current frame,
   /// and shown otherwise; SetActive is called only when the state changes.
   /// </summary>
   private void CheckDisableGears(CurrentMoveInfo currentMove)
   {
      if (Character.CharacterMaterialFX.EquippedGear)
      {
         bool positiveResult = true;
         for (int i = 0; i < currentMove.Move.disableGears.Length; i++)
         {
            DisableGear disableGear = currentMove.Move.disableGears[i];
            if (currentMove.currentFrame >= disableGear.disableFrameBegin && currentMove.currentFrame < disableGear.disableFrameEnds)
            {
               positiveResult = false;
               break;
            }
            
         }

         if (Character.CharacterMaterialFX.EquippedGear.activeInHierarchy != positiveResult)
         {
            Character.CharacterMaterialFX.EquippedGear.SetActive( positiveResult);
         }
      }
      
   }

   /// <summary>
   /// Drives what a grabbing move forces on its victim. Each override fires once, when its
   /// castingFrame is reached. It can set the victim's stun directly (frames times one input step),
   /// start an override move chosen by character id, and reset the victim's external forces.
   /// </summary>
   private void CheckOponentOverrides(CurrentMoveInfo currentMove, BrawlerCharacter opponent)
   {
      for (int i = 0, iMax = currentMove.Move.opponentOverride.Length; i < iMax; i++)
      {
         if (!currentMove.opponentOverrideCasted[i])
         {
            OpponentOverride op = currentMove.Move.opponentOverride[i];
            if (currentMove.currentFrame >= op.castingFrame)
            {
               if (op.stun && op.stunTime>0)
               {
                  opponent.BehaviourState.IsStunned = true;
                  opponent.Controller._stunTime = op.stunTime * GameplayController.InputDeltaTime;
               }
               MoveInfo overrideMove = op.move;
               // A character-specific entry replaces the generic move when its id occurs in the
               // victim's CharacterId; with several matches, the last one wins.
               foreach (OverrideMove overrideMoveInfo in op.characterSpecificMoves)
               {
                  if (opponent.HeroInfo.CharacterId.Contains(overrideMoveInfo.characterId))
                  {
                     overrideMove = overrideMoveInfo.move;
                  }
               }
               if (overrideMove != null)
               {
                  MoveInfo oMove = overrideMove;
                  // The override move starts from frame 0, and its first frame runs at once on the
                  // victim's controller, so the victim reacts in the same input frame.
                  if (opponent.SetCurrentMove(oMove))
                  {
                     opponent.CurrentMove.overrideStartupFrame = 0;
                     opponent.Controller.ExecuteReactiveMove(opponent.CurrentMove);
                     opponent.Controller.ExecuteMoveLogic(opponent.CurrentMove);
                     opponent.CurrentMove.hitAnimationOverride = op.overrideHitAnimations;
                  }
               }
               if (op.resetAppliedForces)
               {
                  opponent.Movement.ResetExternalForces(true, true);
               }
               currentMove.opponentOverrideCasted[i] = true;
            }
         }
      }
   }

   private void ResetTimeScale()
   {
      Time.timeScale = GameplayController.GAMEPLAY_CONFIG.gameSpeed;
   }

   /// <summary>
   /// Input allowed during a freeze: move caching, directional influence, taunts and tech presses.
   /// None of it runs while movements are locked.
   /// </summary>
   protected virtual void HandleInputOnFreeze()
   {
      if (GameplayController.GAMEPLAY_CONFIG.lockMovements)
      {
         return;
      }
      CacheFromInput(_input.HorizontalAxis, _input.VerticalAxis);
      AddDI();
      HandleEmojiInput();
      HandleTechInput();
   }

   /// <summary>
   /// Directional influence on the last frozen frame of a stunned character: the pending knockback
   /// is rotated toward the stick. That knockback is the one stored in the freeze data, or the
   /// external forces if none is stored. The rotation is (sin of the angle between force and stick
   /// × stick length)² × 18 degrees, signed by the cross product. A full stick at 90° to the force
   /// turns it 18°, at 30° it turns it 4.5°, and a stick along the force does not turn it.
   /// </summary>
   private void AddDI()
   {
      if (GameplayController.Instance.LastFrameFrozen(Character) && Character.BehaviourState.IsStunned)
      {
         FrameFreezeData frameData = GameplayController.Instance.GetFreezeData(Character);
         Vector3 prevMovement = frameData.ForceToApply != Vector2.zero ? (Vector3)frameData.ForceToApply : Character.Movement.ExternalForces;
         Vector3 input = new Vector3(Input.GetAxisRaw(Input.HorizontalAxis), Input.GetAxisRaw(Input.VerticalAxis), 0);
         Quaternion q = Quaternion.FromToRotation(prevMovement, input);
         
         float diAngle = q.eulerAngles.z;
         float diEffectiveness = Mathf.Sin(diAngle * Mathf.Deg2Rad) * Mathf.Sqrt(input.x * input.x + input.y * input.y);
         float rotationAngle = diEffectiveness * diEffectiveness * 18f;
         float crossProduct = Mathf.Sign(Vector3.Cross(prevMovement, input).z);

         // The stored freeze force is replaced when there is one; otherwise the rotated force
         // becomes the new external force.
         Vector3 finalForce = Quaternion.Euler(0, 0, crossProduct * rotationAngle) * prevMovement;
         if (frameData.ForceToApply != Vector2.zero)
         {
            frameData.ForceToApply = finalForce;
         }
         else
         {
            Character.Movement.SetExternalForce(finalForce);
         }


      }
   }

   List<RewiredInputReference> inputPresses;
   List<RewiredInputReference> inputDowns;
   List<RewiredInputReference> inputReleases;
   List<RewiredInputReference> inputDownCombinations;
   List<RewiredInputReference> inputPressCombinations;
   List<RewiredInputReference> inputReleaseCombinations;

   /// <summary>
   /// Hold time in seconds: one input step for each frame the input is down.
   /// </summary>
   private void IncrementHeldDown(RewiredInputReference rInputReference)
   {
      rInputReference.heldDown += GameplayController.InputDeltaTime;
   }

   /// <summary>
   /// Rebuilds this frame's press, down and release lists from the input references and builds the
   /// three combination lists. Moves they match are cached in the order press, release, hold.
   /// Ghosts read no input.
   /// </summary>
   protected void CacheFromInput(RewiredInputReference horizontalInput, RewiredInputReference verticalInput)
   {
      if (Character.BehaviourState.IsGhost)
      {
         return;
      }

      inputPresses.Clear();
      inputDowns.Clear();
      inputReleases.Clear();
      inputDownCombinations.Clear();
      inputPressCombinations.Clear();
      inputReleaseCombinations.Clear();

      PopulateInputLists();

      // Buttons that the running move listens to for press or hold execution, and that are neither
      // down nor released this frame, are added as releases. They then take part in release
      // matching and get heldDown zeroed below.
      if (Character.CurrentMove.Move)
      {
         MoveInfo currentMove = Character.CurrentMove.Move;
         for (int i = 0, iMax = currentMove.inputs.Length; i < iMax; i++)
         {
            MoveInput move = currentMove.inputs[i];
            if (move.onPressExecution || move.onButtonDownExecution)
            {
               for (int j = 0, jMax = move.buttonExecution.Length; j < jMax; j++)
               {
                  InputButton button = move.buttonExecution[j];

                  bool wasFound = false;
                  for (int k = 0, kMax = inputDowns.Count; k < kMax; k++)
                  {
                     if (inputDowns[k].engineRelatedButton == (int) button)
                     {
                        wasFound = true;
                        break;
                     }
                  }

                  if (!wasFound)
                  {
                     for (int k = 0, kMax = inputReleases.Count; k < kMax; k++)
                     {
                        if (inputReleases[k].engineRelatedButton == (int) button)
                        {
                           wasFound = true;
                           break;
                        }
                     }
                     if (!wasFound)
                     {
                        RewiredInputReference entry = Input.GetInputReferenceByButton(button);
                        if (entry != null)
                        {
                           inputReleases.Add(entry);
                        }
                     }
                  }
               }
            }
         }
      }

      PopulateInputCombinations(inputPresses, inputDowns, inputReleases, inputDownCombinations, inputPressCombinations,
         inputReleaseCombinations);

      CacheMoveCombination(inputPressCombinations, MovesHelper.ButtonInputType.OnButtonPressed);
      CacheMoveCombination(inputReleaseCombinations, MovesHelper.ButtonInputType.OnButtonRelease);
      CacheMoveCombination(inputDownCombinations, MovesHelper.ButtonInputType.OnHoldButtonDown);

      // Zeroing comes after matching, so a released input starts its next hold from 0.
      for (int i = 0, iMax = inputReleases.Count; i < iMax; i++)
      {
         inputReleases[i].heldDown = 0f;
      }
   }

   /// <summary>
   /// A held button is added to downs and builds hold time, a new press goes to presses, and a
   /// release to releases; one button can be in downs and presses on the same frame. Axes use the
   /// dead zone. The first frame outside it (heldDown 0) is a press, later frames are downs, and
   /// the first frame back inside after a hold is a release.
   /// </summary>
   private void PopulateInputLists()
   {
      for (int i = 0; i < _input.InputReferences.Length; i++)
      {
         RewiredInputReference rInputReference = _input.InputReferences[i];
         if (rInputReference.inputType == InputType.Button)
         {
               
            if (Input.GetButton(rInputReference))
            {
               inputDowns.Add(rInputReference);
               IncrementHeldDown(rInputReference);
            }

            if (Input.GetButtonPressed(rInputReference))
            {
               inputPresses.Add(rInputReference);
            }

            if (Input.GetButtonUp(rInputReference))
            {
               inputReleases.Add(rInputReference);
            }
         }
         else
         {
            // Only the vertical axis reference uses the vertical dead zone; every other axis uses
            // the horizontal one.
            bool isVerticalAxis = rInputReference == _input.VerticalAxis;
            float input = Input.GetAxisRaw(rInputReference);
            float deadZonedInput = Input.CheckDeadZone(isVerticalAxis ? InputType.VerticalAxis : InputType.HorizontalAxis, input);

            if (deadZonedInput != 0)
            {
               
               if (rInputReference.heldDown == 0)
               {
                  inputPresses.Add(rInputReference);
               }
               else
               {
                  inputDowns.Add(rInputReference);
               }
               IncrementHeldDown(rInputReference);
            }

            if (rInputReference.heldDown > 0 && deadZonedInput == 0)
            {
               inputReleases.Add(rInputReference);
            }
         }
      }
   }

   /// <summary>
   /// Returns whether MovesHelper.GetMove found any move for this combination; found moves are
   /// cached with the current direction signs.
   /// </summary>
   private bool CacheMoveCombination(List<RewiredInputReference> buttonCombinations,
      MovesHelper.ButtonInputType inputType)
   {
      storedMoves.Clear();
      Character.MovesHelper.GetMove(buttonCombinations, Character.CurrentMove, inputType, storedMoves);
      if (storedMoves.Count>0)
      {
         CacheMoves(storedMoves);
         return true;
      }
      return false;
   }

   /// <summary>
   /// Down combinations are the downs plus this frame's new presses. Press combinations are the
   /// presses plus any held axes, so a press with the stick already held still matches a
   /// directional move. Duplicates are skipped by actionID, and each list is built only when its
   /// base list is non-empty. For example, a stick held forward with attack newly pressed gives
   /// downs {forward, attack} and presses {attack, forward}.
   /// </summary>
   private void PopulateInputCombinations(List<RewiredInputReference> buttonPresses, List<RewiredInputReference> buttonDowns, List<RewiredInputReference> buttonReleases, List<RewiredInputReference> buttonDownCombinations, List<RewiredInputReference> buttonPressCombinations, List<RewiredInputReference> buttonReleaseCombinations)
   {
      if (buttonDowns.Count > 0)
      {
         buttonDownCombinations.AddRange(buttonDowns);
         for (int i = 0; i < buttonPresses.Count; i++)
         {
            bool found = false;

            RewiredInputReference entry = buttonPresses[i];
            for (int j = 0; j < buttonDownCombinations.Count; j++)
            {

               if (buttonDownCombinations[j].actionID == entry.actionID)
               {
                  found = true;
                  break;
               }
            }

            if (!found)
            {
               buttonDownCombinations.Add(entry);

            }
         }
      }

      if (buttonPresses.Count > 0)
      {
         buttonPressCombinations.AddRange(buttonPresses);
         for (int i = 0; i < buttonDowns.Count; i++)
         {
            RewiredInputReference entry = buttonDowns[i];
            if (entry.inputType == InputType.HorizontalAxis || entry.inputType == InputType.VerticalAxis)
            {
               bool found = false;
               for (int j = 0; j < buttonPressCombinations.Count; j++)
               {
                  if (buttonPressCombinations[j].actionID == entry.actionID)
                  {
                     found = true;
                     break;
                  }
               }

               if (!found)
               {
                  buttonPressCombinations.Add(entry);
               }
            }
         }
      }

      if (buttonReleases.Count > 0)
      {
         buttonReleaseCombinations.AddRange(buttonReleases);
      }
   }

   /// <summary>
   /// Applies drift and movement from the stick, then the tech, jump, horizontal and taunt
   /// handlers. A stunned character drifts only when airborne and past the apex, at
   /// directionalInputPercent of air speed. During a move the character drifts at air speed, scaled
   /// by the move's ignoreInputCurve when input is locked. In both cases drift is skipped when
   /// external forces already exceed air speed in the stick's direction.
   /// </summary>
   protected virtual void HandleGameplayInput()
   {
      if (GameplayController.GAMEPLAY_CONFIG.lockMovements)
      {
         return;
      }
      // Recomputed because ResolveMove may have flipped the character since DoUpdate's earlier
      // call.
      CalculateOrientationAndAxis();

      this._currentHorizontalInputAbs = this.Input.CheckDeadZone(InputType.HorizontalAxis, Mathf.Abs(this._currentHorizontalInput));
      _horizontalInputDelta = _input.GetAxisRawDelta(_input.HorizontalAxis);
      // MOVEMENT

      if (Character.BehaviourState.IsStunned)
      {
         if (_currentHorizontalInputAbs > 0f)
         {
            if (!(Mathf.Abs(Character.Movement.ExternalForces.x) >= Character.CharacterInfo.physics.speedInAir) || Mathf.Sign(_currentHorizontalInput) != Mathf.Sign(Character.Movement.ExternalForces.x))
            {
               if (!Character.Movement.State.IsGrounded && Character.Movement.State.AirApexReached)
               {
                  // Drift eases toward the target, covering InputDeltaTime ×
                  // speedAccelerationInAir of the gap each frame; for example, 1/60 × 6 covers one
                  // tenth.
                  float speedInAir =_currentHorizontalInput * Character.CharacterInfo.physics.speedInAir * GameplayController.GAMEPLAY_CONFIG.inputOptions.directionalInputPercent;
                  Character.Movement.SetHorizontalMovementInput(Mathf.Lerp(Character.Movement.HorizontalMovement, speedInAir, GameplayController.InputDeltaTime * Character.CharacterInfo.physics.speedAccelerationInAir));
               }
            }
         }
      }
      else
      {
         if (Character.CurrentMove.Move)
         {
            if (_currentHorizontalInputAbs > 0)
            {
               if (!(Mathf.Abs(Character.Movement.ExternalForces.x) >= Character.CharacterInfo.physics.speedInAir) || Mathf.Sign(_currentHorizontalInput) != Mathf.Sign(Character.Movement.ExternalForces.x))
               {
                  // Moves that lock input on all animation frames get no drift; other locked moves
                  // scale the stick by ignoreInputCurve at the current animation frame.
                  if (!Character.CurrentMove.Move.lockedinput || !Character.CurrentMove.Move.ignoreInputOnAllAnimationFrames)
                  {
                     float ignoreInputPercent = 1;
                     if (Character.CurrentMove.Move.lockedinput)
                     {
                        ignoreInputPercent = Character.CurrentMove.Move.ignoreInputCurve.Evaluate(Character.MecanimHelper.CurrentAnimationData.normalizedTime*Character.MecanimHelper.CurrentAnimationData.totalFrames);
                     }
                     var inputValueLerped = _currentHorizontalInput*ignoreInputPercent;

                     float horizontalValueToSet = Mathf.Lerp(Character.Movement.HorizontalMovement, inputValueLerped * Character.CharacterInfo.physics.speedInAir, GameplayController.InputDeltaTime * Character.CharacterInfo.physics.speedAccelerationInAir);
                     // Horizontal external force is reset, so the drift sets horizontal speed
                     // directly.
                     Character.ResetForces(true, false);
                     Character.Movement.SetHorizontalMovementInput(horizontalValueToSet);
                  }
               }
            }
         }
      }
      // The jump handler runs before horizontal input, so a jump started this frame already counts
      // in the turn check, which skips jumping characters.
      HandleTechInput();
      HandleJumpInput();
      HandleHorizontalInput(_input.HorizontalAxis);
      HandleEmojiInput();
   }

   /// <summary>
   /// Tech timing in GameplayFrames: lastTechAt is the last accepted tech press, and
   /// lastTechAttemptAt the last Dash press while stunned. BlockoutTeching turns techingAllowed
   /// off; ReleaseStun and ResetCharacterFallout turn it back on.
   /// </summary>
   private int lastTechAt = -1;
   private int lastTechAttemptAt = - 1;
   private bool techingAllowed = true;

   /// <summary>
   /// A tech is accepted only when more than 48 frames have passed since the previous attempt, and
   /// every attempt restarts that gap, so repeated pressing keeps teching locked out.
   /// </summary>
   private void HandleTechInput()
   {
      if (this.Character.BehaviourState.IsStunned  && _input.GetButtonPressed(InputButton.Dash))
      {
         if (techingAllowed && GameplayController.Instance.GameplayFrame - lastTechAttemptAt > 48)
         {
            lastTechAt = GameplayController.Instance.GameplayFrame;
         }
         
         lastTechAttemptAt = GameplayController.Instance.GameplayFrame;
      }
   }

   /// <summary>
   /// A tech is valid for 8 frames after an accepted press, and only while bouncing, laying or
   /// standing up; for example, one accepted at frame 200 works through frame 208.
   /// </summary>
   public bool CanTech()
   {
     return GameplayController.Instance.GameplayFrame - lastTechAt <= 8 &&
              (BouncingOrStandingUp());
   }

   public void BlockoutTeching()
   {
      this.techingAllowed = false;
   }

   private bool BouncingOrStandingUp()
   {
      return Character.Movement.State.IsBouncing ||
      Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_standUp ||
      Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_standUpReverse
      || Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_layingOnGround;
   }

   /// <summary>
   /// Taunts are limited to one per more than 120 GameplayFrames; up is checked before left, and
   /// left before right.
   /// </summary>
   private void HandleEmojiInput()
   {
      if (GameplayController.Instance.GameplayFrame - lastEmojiAtInputFrame > 120)
      {
         if (_input.GetButtonPressed(InputButton.DpadUp))
         {
            lastEmojiAtInputFrame = GameplayController.Instance.GameplayFrame;
            Character.PlayTauntEmoji(Player.PlayerSetup.TauntEmojiU);
         }
         else if (_input.GetButtonPressed(InputButton.DpadLeft))
         {
            lastEmojiAtInputFrame = GameplayController.Instance.GameplayFrame;
            Character.PlayTauntEmoji(Player.PlayerSetup.TauntEmojiL);
         }
         else if (_input.GetButtonPressed(InputButton.DpadRight))
         {
            lastEmojiAtInputFrame = GameplayController.Instance.GameplayFrame;
            Character.PlayTauntEmoji(Player.PlayerSetup.TauntEmojiR);
         }
      }
   }

   /// <summary>
   /// Shared-stock prompt for a player with no lives. It finds the teammate with the most lives
   /// above 1; while one exists, it shows the prompt and reads input directly. When the input
   /// references whose engineRelatedButton is 8 and 9 are both down on the same frame, the game
   /// mode transfers a stock.
   /// </summary>
   private void HandleSharedStockInput()
   {
      BrawlerCharacterController bestPlayer = null;
      for (int i = 0; i < GameplayController.Instance.CharacterControllers.Count; i++)
      {
         var brawlerCharacterController = GameplayController.Instance.CharacterControllers[i];
         if (brawlerCharacterController != this
             && brawlerCharacterController.Lives > 1 &&
             brawlerCharacterController.Player.PlayerSetup.TeamIndex == this.Player.PlayerSetup.TeamIndex)
         {
            // Only strictly more lives replace the candidate, so ties keep the first teammate
            // found.
            if (bestPlayer == null || bestPlayer.Lives < brawlerCharacterController.Lives)
            {
               bestPlayer = brawlerCharacterController;
            }
         }
      }

      if (bestPlayer != null)
      {
         BaseMenuController<InGameMenuController>.Instance.uiGameplay.ToggleShareStockUI(Player, true);
         float btnUseHeldTime = -1f;
         float btnSkillHeldTime = -1f;
         inputPresses.Clear();
         inputDowns.Clear();
         inputReleases.Clear();
         PopulateInputLists();
         for (int i = 0; i < _input.InputReferences.Length; i++)
         {
            RewiredInputReference entry = _input.InputReferences[i];
            if (entry.engineRelatedButton == 8)
            {
               if (InputDowns.Contains(entry))
               {
                  btnUseHeldTime = entry.heldDown;
               }
            }
            else if (entry.engineRelatedButton == 9)
            {
               if (InputDowns.Contains(entry))
               {
                  btnSkillHeldTime = entry.heldDown;
               }
            }
         }

         // Released inputs get heldDown reset here because CacheFromInput does not run for a
         // disabled character.
         for (int i = 0, iMax = inputReleases.Count; i < iMax; i++)
         {
            inputReleases[i].heldDown = 0f;
         }

         if (btnUseHeldTime >= 0 && btnSkillHeldTime >= 0)
         {
            GameModeHandler.Instance.CurrentGameMode.ShareStock(this, bestPlayer);
         }
      }
      else
      {
         BaseMenuController<InGameMenuController>.Instance.uiGameplay.ToggleShareStockUI(Player, false);
      }
   }

   /// <summary>
   /// Runs a buffered jump as soon as nothing blocks it, and otherwise ages the buffer. It then
   /// reads new jump input and handles holding down: fast fall after the apex, ignoring one-way
   /// platforms, and dropping through them.
   /// </summary>
   private void HandleJumpInput()
   {
      if (jumpCache.HasStoredJump)
      {
         bool cachedJumpExecuted = false;
         if (!Character.CurrentMove.Move)
         {
            if (!Character.BehaviourState.IsStunned && !Character.BehaviourState.IsGrabbed)
            {
               // Only NormalJump and DoubleJump buffers start a jump; the buffer is cleared either
               // way.
               if (jumpCache.jType == JumpType.NormalJump)
               {
                  Character.KillCurrentMove(null,false);
                  CheckInterruptLanding();
                  Character.MovesHelper.totalAirMoves = 0;
                  Character.MovesHelper.TakeOff_Start();
               }
               else if (jumpCache.jType == JumpType.DoubleJump)
               {
                  Character.KillCurrentMove(null,false);
                  CheckInterruptLanding();
                  Character.MovesHelper.JumpDoubleUp_Start();
                  Character.Movement.Jump(Character.CharacterInfo.physics.doublejumpForce);
               }
               jumpCache.Clear();
               cachedJumpExecuted = true;
            }
         }
         if (!cachedJumpExecuted)
         {
            // A stunned airborne character whose stun has run out can spend the buffered jump to
            // break the stun with a double jump.
            if (Character.BehaviourState.IsStunned && !Character.Movement.State.IsGrounded && StunTime <= 0 && _enableJumpOnStun)
            {
               ReleaseStun();
               Character.MovesHelper.JumpDoubleUp_Start();
               Character.Movement.Jump(Character.CharacterInfo.physics.doublejumpForce);
               jumpCache.Clear();
            }
            else
            {
               jumpCache.UpdateJumpCache(GameplayController.InputDeltaTime);
            }
         }
      }

      // The jump button press is read directly from the input, not from the cached press list.
      RewiredInputReference jumpButton = _input.GetInputReferenceByButton(InputButton.Jump);

      bool pressedJump = _input.GetButtonPressed(jumpButton);
      float verticalAxisDelta = 0f;
      // The stick flick is read only past joystickJumpThreshold and without a button press; it
      // also feeds the fast-fall check below.
      if (!pressedJump && Math.Abs(_currentVerticalInput) >= GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickJumpThreshold)
      {
         verticalAxisDelta = _input.GetAxisRawDeltaNoDeadZone(Input.VerticalAxis);
      }

      // A stick-up jump needs both a fast enough flick and the player's stickUpJump option.
      if (pressedJump || (verticalAxisDelta > GameplayController.GAMEPLAY_CONFIG.inputOptions.verticalJoystickSensitivity  && Player.PlayerSetup.stickUpJump))
      {
         // A jump needs one available jump and no take-off in progress.
         if (Character.BehaviourState.AvailableJumps > 0 && !Character.BehaviourState.IsTakingOff)
         {     
            JumpStart();
         }
      }



      // Stick held below joystickFallThreshold, with no move and no stun.
      if (_currentVerticalInput < GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickFallThreshold && !Character.CurrentMove.Move && !Character.BehaviourState.IsStunned)
      {
         if (Character.BehaviourState.IsJumping && !Character.BehaviourState.IsTakingOff && !Character.BehaviourState.IsLanding && Character.Movement.State.AirApexReached)
         {
            if (Mathf.Abs(verticalAxisDelta) > GameplayController.GAMEPLAY_CONFIG.inputOptions.verticalJoystickSensitivity)
            {
               JumpDown();
            }
            // While Velocity.y is below maxFreeFallSpeed, one-way platforms are ignored for this
            // frame.
            if (Character.Movement.Velocity.y < Character.CharacterInfo.physics.maxFreeFallSpeed)
            {
               Character.Movement.ignoreOneWayPlatformThisFrame = true;
            }

         }

         bool onOneWayPlatform = false;
         if (Character.Movement.State.IsGrounded)
         {

            if (!Character.BehaviourState.IsJumping || Character.BehaviourState.IsLanding)
            {
               if (Character.Movement.State.GroundObject != null &&
                   GameplayController.GAMEPLAY_CONFIG.oneWayPlatformMask.ContainsLayer(Character.Movement.State.GroundObject.layer))
               {
                  onOneWayPlatform = true;
                  // Drop-through timing. The counter is reloaded with fallDelay whenever the
                  // condition breaks, so a held stick counts down before dropping; for example,
                  // fallDelay 3 drops on the fourth held frame. A counter already at 0 drops at
                  // once.
                  if (fallDownCounter <= 0)
                  {
                     fallDownCounter = GameplayController.GAMEPLAY_CONFIG.physicsOptions.fallDelay;
                     Character.Movement.FallThrowPlatform();
                  }
                  else
                  {
                     fallDownCounter--;
                  }
               }
            }
         }

         if (!onOneWayPlatform)
         {
            fallDownCounter = GameplayController.GAMEPLAY_CONFIG.physicsOptions.fallDelay;
         }
      }
      else
      {
         fallDownCounter = GameplayController.GAMEPLAY_CONFIG.physicsOptions.fallDelay;
      }
   }

   /// <summary>
   /// Writes engineRelatedButton on the C-stick and main-stick references for the current facing,
   /// before moves are matched. C-stick forward and back swap their two values with facing. The
   /// horizontal axis gets 0 when the stick's sign agrees with facing and 1 when it opposes it,
   /// with a centred stick treated as positive. The vertical axis gets 2 when centred or up and 3
   /// when down.
   /// </summary>
   private void CalculateOrientationAndAxis()
   {
      if (Character.IsFacingRight)
      {
         Input.CstickForward.engineRelatedButton  = 18;
         Input.CstickBack.engineRelatedButton     = 17;
      }
      else
      {
         Input.CstickForward.engineRelatedButton  = 17;
         Input.CstickBack.engineRelatedButton     = 18;
      }

      //Vertical and Horizontal Axis:

      if (_currentHorizontalInput >= 0)
      {
         Input.HorizontalAxis.engineRelatedButton    = Character.IsFacingRight ? 0 : 1;
      }
      else
      {
         Input.HorizontalAxis.engineRelatedButton    = Character.IsFacingRight ? 1 : 0;
      }

      if (_currentVerticalInput >= 0)
      {
         Input.VerticalAxis.engineRelatedButton      = 2;
      }
      else
      {
         Input.VerticalAxis.engineRelatedButton      = 3;
      }
   }

   private void CacheMoves(List<StoredMove> storedMoves)
   {
      for (int i = 0, iMax = storedMoves.Count; i < iMax; i++)
      {
         StoredMove storedMove = storedMoves[i];
         Character.CacheMove(storedMove, GetHorizontalDirectionSign(storedMove), GetVerticalDirectionSign(storedMove));
      }
   }

   /// <summary>
   /// Vertical sign a stored move is compared with: the digital C-stick value when the triggered
   /// input uses C-stick up or down, otherwise -1, 0 or 1 from the main stick. An out-of-range
   /// triggeredInputIndex falls back to the main stick.
   /// </summary>
   public float GetVerticalDirectionSign(StoredMove sMove)
   {
      bool useCstick = false;

      if (sMove.triggeredInputIndex >= 0 && sMove.move.inputs.Length > sMove.triggeredInputIndex)
      {
         for (int i = 0; i < sMove.move.inputs[sMove.triggeredInputIndex].buttonExecution.Length; i++)
         {
            if (sMove.move.inputs[sMove.triggeredInputIndex].buttonExecution[i] == InputButton.CstickUp ||
                sMove.move.inputs[sMove.triggeredInputIndex].buttonExecution[i] == InputButton.CstickDown)
            {
               useCstick = true;
               break;
            }
         }
      }

      if (useCstick)
         return CurrentCstickVerticalDigital;

      return CurrentVerticalInput == 0 ? 0 : Mathf.Sign(CurrentVerticalInput);
   }

   /// <summary>
   /// Horizontal counterpart: the digital C-stick value when the triggered input uses C-stick
   /// forward or back, otherwise the main stick's sign.
   /// </summary>
   public float GetHorizontalDirectionSign(StoredMove sMove)
   {
      bool useCstick = false;

      if (sMove.triggeredInputIndex >= 0 && sMove.move.inputs.Length > sMove.triggeredInputIndex)
      {
         for (int i = 0; i < sMove.move.inputs[sMove.triggeredInputIndex].buttonExecution.Length; i++)
         {
            if (sMove.move.inputs[sMove.triggeredInputIndex].buttonExecution[i] == InputButton.CstickForward ||
                sMove.move.inputs[sMove.triggeredInputIndex].buttonExecution[i] == InputButton.CstickBack)
            {
               useCstick = true;
               break;
            }
         }
      }

      if (useCstick)
         return CurrentCstickHorizontalDigital;

      return CurrentHorizontalInput == 0 ? 0 : Mathf.Sign(CurrentHorizontalInput);
   }

   /// <summary>
   /// Fast fall: vertical movement input is set to twice maxFreeFallSpeed.
   /// </summary>
   private void JumpDown()
   {
      Character.Movement.SetVerticalMovementInput(Character.CharacterInfo.physics.maxFreeFallSpeed * 2);
   }

   /// <summary>
   /// Sprinting is considered only on the ground, outside jump, landing, take-off and stun.
   /// Otherwise the timer is preloaded with keyboardSprintReactionTime plus
   /// joystickJumpReactionTime.
   /// </summary>
   protected void HandleSprintInput()
   {
      if (Character.CanSprint && Character.Movement.State.IsGrounded && !Character.BehaviourState.IsJumping &&
          !Character.BehaviourState.IsLanding && !Character.BehaviourState.IsTakingOff &&
          !Character.BehaviourState.IsStunned)
      {
         if (Player.PlayerSetup.IsUsingJoystick())
         {
            HandleSprintJoystick();
         }
         else
         {
            HandleSprintKeyboard();
         }
      }
      else
      {
         _sprintReactionTime = GameplayController.GAMEPLAY_CONFIG.inputOptions.keyboardSprintReactionTime +
                               GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickJumpReactionTime;
      }
   }

   /// <summary>
   /// A running move, or a centred and still stick, ends the sprint. A sprint starts when the stick
   /// passes joystickSprintThreshold while the timer is inside (0, joystickSprintReactionTime). The
   /// timer restarts at one input step when the stick changes sign or leaves neutral, and grows
   /// while the stick moves outward. Otherwise it is set to the limit, which closes the window. So
   /// only a fast push from neutral sprints; for example, a 0.1 s limit at 1/60 s allows roughly
   /// five input frames.
   /// </summary>
   protected virtual void HandleSprintJoystick()
   {
      if (Character.BehaviourState.IsSprinting && Character.CurrentMove.Move)
      {
         _sprintReactionTime = 0f;
         Character.BehaviourState.IsSprinting = false;
         Character.MovesHelper.KillCurrentBasicMove(false);
      }

      if (Character.BehaviourState.IsSprinting && _currentHorizontalInputAbs == 0f && _horizontalInputDelta == 0)
      {
         _sprintReactionTime = 0f;
         Character.BehaviourState.IsSprinting = false;
      }

      if (!Character.BehaviourState.IsSprinting)
      {
         if (_currentHorizontalInputAbs > GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickSprintThreshold &&
             !Character.CurrentMove.Move && _sprintReactionTime > 0f &&
             _sprintReactionTime < GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickSprintReactionTime)
         {
            if (Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_turnSprint)
            {
               Character.BehaviourState.IsSprinting = true;
            }
            else
            {
               // A sprint that does not come from a turn-sprint first flips the character toward
               // the stick's side.
               if (CurrentHorizontalInput > 0f != Character.IsFacingRight)
               {
                  Character.Flip();
               }

               Character.MovesHelper.SprintStart_Start();
            }
            
         }
         float lastHorizontalInput = _input.GetAxisRawLastFrame(_input.HorizontalAxis);
         if (Mathf.Sign(_currentHorizontalInput) != Math.Sign(lastHorizontalInput) || lastHorizontalInput == 0f)
         {
            _sprintReactionTime = GameplayController.InputDeltaTime;
            return;
         }
         // Stick still moving outward, or held, on the same side: the timer keeps growing.
         if (_currentHorizontalInput > 0f && _horizontalInputDelta >= 0 ||
             _currentHorizontalInput < 0f && _horizontalInputDelta <= 0)
         {
            _sprintReactionTime += GameplayController.InputDeltaTime;
            return;
         }

         // Stick moving back toward centre: the timer jumps to the limit, closing the window until
         // the stick crosses or returns to centre.
         _sprintReactionTime = GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickSprintReactionTime;
      }
   }

   /// <summary>
   /// Keyboard double-tap sprint. Releasing Forward or Back starts the timer at one input step and
   /// records which one was released, and the timer keeps growing while neither is held. A sprint
   /// starts when Forward is pressed after a Forward release while facing right, or Back after a
   /// Back release while facing left, before keyboardSprintReactionTime. For example, with a 0.2 s
   /// limit, a second tap 0.1 s later sprints.
   /// </summary>
   protected virtual void HandleSprintKeyboard()
   {
      float maxSprintTime = GameplayController.GAMEPLAY_CONFIG.inputOptions.keyboardSprintReactionTime;
      bool back = _input.GetButton(InputButton.Back);
      bool forward = _input.GetButton(InputButton.Forward);
      bool backUp = _input.GetButtonUp(InputButton.Back);
      bool forwardUp = _input.GetButtonUp(InputButton.Forward);

      if (back || forward)
      {
         if (!Character.BehaviourState.IsSprinting)
         {
            if ((Character.IsFacingRight && forward && _sprintRightSide) || (!Character.IsFacingRight && back && !_sprintRightSide))
            {
               if (_sprintReactionTime > 0f && _sprintReactionTime < maxSprintTime)
               {
                  if (Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_turnSprint)
                  {
                     Character.BehaviourState.IsSprinting = true;
                  }
                  else
                  {
                     Character.MovesHelper.SprintStart_Start();
                  }
               }
            }
         }
         // Any held direction keeps the timer at 0, so after release the sprint ends once the
         // timer passes the limit.
         _sprintReactionTime = 0;
      }
      else if (backUp)
      {
         _sprintReactionTime = GameplayController.InputDeltaTime;
         _sprintRightSide = false;
      }
      else if (forwardUp)
      {
         _sprintReactionTime = GameplayController.InputDeltaTime;
         _sprintRightSide = true;
      }
      else if (_sprintReactionTime > 0f)
      {
         _sprintReactionTime += GameplayController.InputDeltaTime;
      }

      if (Character.BehaviourState.IsSprinting && _sprintReactionTime > maxSprintTime)
      {
         _sprintReactionTime = 0;
         if (Character.CurrentMove.Move)
         {
            Character.BehaviourState.IsSprinting = false;
            Character.MovesHelper.KillCurrentBasicMove(false);
         }
         else
         {
            Character.BehaviourState.IsSprinting = false;
         }
      }
   }

   /// <summary>
   /// Drops a queued turn; called when a move starts and after a turn is handled.
   /// </summary>
   public void ResetCacheTurnedMove()
   {
      _nextTurn = false;
      _nextTurnDirection = 0f;
   }

   /// <summary>
   /// Handles the main stick: caching direction-plus-button moves, cancelling a finished move on
   /// the ground, horizontal movement, sprint input and turning. blockInput is true while any of
   /// these stops free movement: a move before its basic-move FAF, or an unfinished turn-sprint,
   /// sprint break or stand-up. A bounce, grab, stun or meteor state also stops it. A null FAF
   /// answer counts as passed.
   /// </summary>
   private void HandleHorizontalInput(RewiredInputReference horizontalInputRef)
   {
      bool tmpBool = true;

      bool? turnAnimationPassed = Character.MovesHelper.IsFAFPassed(Character.MovesHelper.BasicMoves.bm_turn);
      bool? turnSprintAnimationPassed =
         Character.MovesHelper.IsFAFPassed(Character.MovesHelper.BasicMoves.bm_turnSprint);

      bool blockInput = !((!Character.CurrentMove.Move || Character.CurrentMove.BasicMoveFAFPassed)
                        && (Character.CurrentBasicMove != Character.MovesHelper.BasicMoves.bm_turnSprint || turnSprintAnimationPassed == tmpBool)
                        && CheckCanInterruptSprintBreak() != false
                        && Character.MovesHelper.IsFAFPassed(Character.MovesHelper.BasicMoves.bm_standUp) != false
                        && Character.MovesHelper.IsFAFPassed(Character.MovesHelper.BasicMoves.bm_standUpReverse) != false
                        && !Character.Movement.State.IsBouncing && !Character.BehaviourState.IsGrabbed
                        && !Character.BehaviourState.IsStunned && !Character.BehaviourState.InMeteor);


      // Combination moves are tried while the raw axis is non-zero but its heldDown is 0. The axis
      // is tried alone as a press, then with each button held since last frame as a hold, or newly
      // pressed as a press. Any cached move blocks movement this frame, and button combinations
      // are skipped when lockInputs is set.
      if (Input.GetAxisRaw(horizontalInputRef)!=0 && horizontalInputRef.heldDown==0)
      {
         List<RewiredInputReference> singleInput = new List<RewiredInputReference>();
         singleInput.Add(horizontalInputRef);
         if (CacheMoveCombination(singleInput, MovesHelper.ButtonInputType.OnButtonPressed))
         {
            blockInput = true;
         }
         else
         {
            for (int i = 0, iMax = _input.InputReferences.Length; i < iMax; i++)
            {
               RewiredInputReference entry = _input.InputReferences[i];
               if (entry.inputType == InputType.Button && !GameplayController.GAMEPLAY_CONFIG.lockInputs)
               {
                  if (Input.GetButton(entry) && Input.GetButtonLastFrame(entry))
                  {
                     singleInput = new List<RewiredInputReference>();
                     singleInput.Add(horizontalInputRef);
                     singleInput.Add(entry);
                     if (CacheMoveCombination(singleInput, MovesHelper.ButtonInputType.OnHoldButtonDown))
                     {
                        blockInput = true;
                     }
                  }
                  if (Input.GetButtonPressed(entry))
                  {
                     singleInput = new List<RewiredInputReference>();
                     singleInput.Add(horizontalInputRef);
                     singleInput.Add(entry);
                     if (CacheMoveCombination(singleInput, MovesHelper.ButtonInputType.OnButtonPressed))
                     {
                        blockInput = true;
                     }
                  }
               }
            }
         }
      }



      float horizontalInput = _currentHorizontalInput;
      // On the ground, stick input or a queued turn ends a move that has passed its basic-move
      // FAF.
      if (Character.Movement.State.IsGrounded)
      {
         if (horizontalInput != 0 || _nextTurn)
         {
            if (Character.CurrentMove.Move && Character.CurrentMove.BasicMoveFAFPassed)
            {
               Character.KillCurrentMove(null,false);
            }
         }
      }
      
      if (!blockInput)
      {
         // Debug movement: with a fixed move distance set, the character gets that input only on
         // the first input step of a hold.
         if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.characterMovement &&
             GameplayController.DEBUG.characterMovement_FixedMoveDistance > 0 && horizontalInput != 0f)
         {
            if (horizontalInputRef.heldDown == GameplayController.InputDeltaTime)
            {
               float direction = Mathf.Sign(horizontalInput);
               Character.Movement.SetHorizontalMovementInput(GameplayController.DEBUG.characterMovement_FixedMoveDistance * direction);

            }

         }
         else if (!Player.PlayerSetup.IsUsingJoystick() ||
             _currentVerticalInput > GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickDownLockThreshold)
         {
            float movementSpeed = 0f;
            // Speed by state: air speed while jumping, sprint speed with the stick treated as full
            // deflection, and otherwise run speed.
            if (Character.BehaviourState.IsJumping)
            {
               movementSpeed = Character.CharacterInfo.physics.speedInAir;
            }
            else if (Character.BehaviourState.IsSprinting)
            {
               if (horizontalInput != 0f)
               {
                  horizontalInput = 1 * Mathf.Sign(horizontalInput);
               }

               movementSpeed = Character.CharacterInfo.physics.sprintSpeed;
            }
            else
            {
               movementSpeed = Character.RunSpeed;
            }

            // Smooth movement eases speed toward input × speed by InputDeltaTime × acceleration
            // each frame; with a centred stick nothing is set here. In both modes, moving can cut
            // a landing short.
            if (Character.CharacterInfo.physics.smoothMovement)
            {
               float lerpSpeed = Character.Movement.State.IsGrounded
                  ? Character.CharacterInfo.physics.speedAccelerationOnGround
                  : Character.CharacterInfo.physics.speedAccelerationInAir;
               if (horizontalInput != 0f)
               {
                  Character.Movement.SetHorizontalMovementInput(Mathf.Lerp(Character.Movement.HorizontalMovement,
                     horizontalInput * movementSpeed, GameplayController.InputDeltaTime * lerpSpeed));
                  CheckInterruptLanding();
               }
               
            }
            else if (horizontalInput != 0f)
            {   
               Character.Movement.SetHorizontalMovementInput(horizontalInput * movementSpeed);
               CheckInterruptLanding();
            }
         }
         else
         {
            Character.BehaviourState.IsSprinting = false;
         }
      }
      HandleSprintInput();


      // Turning happens only with no move, not jumping and not stunned.
      if (!Character.CurrentMove.Move && !Character.BehaviourState.IsJumping && !Character.BehaviourState.IsStunned)
      {
        
         // A turn starts from stick input, or from a queued turn once turn and turn-sprint no
         // longer report false. Holding up blocks turning until the vertical hold has lasted more
         // than two input steps.
         bool startingTurnThisFrame = horizontalInput != 0 || (turnAnimationPassed != false && turnSprintAnimationPassed != false && _nextTurn);
         bool canTurn = _currentVerticalInput <= 0f || Input.VerticalAxis.heldDown > 2 * GameplayController.InputDeltaTime;
         if (startingTurnThisFrame && canTurn)
         {
            // When either turn FAF answer is non-null or input is blocked, a non-sprinting turn is
            // stored in _nextTurn for a later frame instead of playing now. This covers stick
            // input against facing, or a queued turn with a centred stick. The return skips
            // ResetCacheTurnedMove.
            if (turnAnimationPassed != null || turnSprintAnimationPassed != null || blockInput)
            {
               if (!Character.BehaviourState.IsSprinting)
               {
                  if (horizontalInput == 0f || Mathf.Sign(horizontalInput) != Character.DirectionSign)
                  {
                     _nextTurn = true;
                     if (horizontalInput != 0f)
                     {
                        _nextTurnDirection = horizontalInput;
                     }
                     return;
                  }
               }
            }
            // Hurt-falling characters do not turn here, but the queued turn is still dropped.
            if (!Character.MovesHelper.HurtFalling)
            {
               if (_nextTurn && _nextTurnDirection != 0f)
               {
                  horizontalInput = _nextTurnDirection;
               }

               if (horizontalInput != 0f && Mathf.Sign(horizontalInput) != Character.DirectionSign)
               {
                  Character.Flip();
                  // Turning while sprinting before sprint start's FAF restarts sprint start and
                  // flags a dash dance; after that point it plays the turn-sprint animation.
                  if (Character.BehaviourState.IsSprinting)
                  {
                     bool? sprintStartPassed = Character.MovesHelper.IsFAFPassed(Character.MovesHelper.BasicMoves.bm_sprintStart);
                     if (sprintStartPassed != null && sprintStartPassed.Value == false)
                     {
                        Character.MovesHelper.SprintStart_Start();
                        Character.BehaviourState.IsDashDancing = true;
                     }
                     else
                     {
                        Character.MovesHelper.TurnSprint_Start();
                     }

                  }
                  else
                  {
                     Character.MovesHelper.Turn_Start();
                  }
               }
            }
            ResetCacheTurnedMove();
         }
      }
   }

   /// <summary>
   /// Jump press handling. When the current move allows it (no move, basic-move FAF passed, or wave
   /// dash or wave land), the first applicable case runs: meteor cancel, breaking an expired
   /// airborne stun, a ground take-off, or an air double jump unless taking off or landing.
   /// Otherwise the jump is buffered for inputBufferTime input steps; for example, 6 steps at 1/60
   /// s keep it for 0.1 s.
   /// </summary>
   private void JumpStart()
   {

      if (!Character.CurrentMove.Move || Character.CurrentMove.BasicMoveFAFPassed
          || Character.CurrentMove.Move.customMoveType == CustomMoveLogic.WAVE_DASH
          || Character.CurrentMove.Move.customMoveType == CustomMoveLogic.WAVE_LAND)
      {
         // The argument is whether meteorCancelJumpPenalty is positive.
         if (Character.CanMeteorCancel(GameplayController.GAMEPLAY_CONFIG.physicsOptions.meteorCancelJumpPenalty > 0))
         {
            ReleaseStun();
            Character.SpawnMeteorCancelEffects();
            Character.MovesHelper.JumpDoubleUp_Start();
            Character.Movement.Jump(Character.CharacterInfo.physics.doublejumpForce);
         }
         else if (Character.BehaviourState.IsStunned && !Character.Movement.State.IsGrounded && StunTime <= 0 && _enableJumpOnStun)
         {
            ReleaseStun();
            Character.MovesHelper.JumpDoubleUp_Start();
            Character.Movement.Jump(Character.CharacterInfo.physics.doublejumpForce);
         }
         else if (!Character.BehaviourState.IsStunned && !Character.BehaviourState.IsGrabbed)
         {
            Character.KillCurrentMove(null,false);
            CheckInterruptLanding();

            if (!Character.BehaviourState.IsJumping && Character.Movement.State.IsGrounded)
            {
               Character.MovesHelper.totalAirMoves = 0;
               Character.MovesHelper.TakeOff_Start();
            }
            else if (!Character.BehaviourState.IsTakingOff && !Character.BehaviourState.IsLanding)
            {
               Character.MovesHelper.JumpDoubleUp_Start();
               Character.Movement.Jump(Character.CharacterInfo.physics.doublejumpForce);
            }
         }
      }
      else
      {
         //BUFF JUMP
         if (!Character.BehaviourState.IsStunned && !Character.BehaviourState.IsGrabbed)
         {
            if (!Character.BehaviourState.IsJumping && Character.Movement.State.IsGrounded)
            {
               jumpCache.SetJumpCache(JumpType.NormalJump, GameplayController.GAMEPLAY_CONFIG.inputOptions.inputBufferTime * GameplayController.InputDeltaTime);
            }
            else if (!Character.BehaviourState.IsTakingOff && !Character.BehaviourState.IsLanding && !Character.Movement.State.IsGrounded)
            {
               jumpCache.SetJumpCache(JumpType.DoubleJump, GameplayController.GAMEPLAY_CONFIG.inputOptions.inputBufferTime * GameplayController.InputDeltaTime);
            }
         }
         else if (Character.BehaviourState.IsStunned && !Character.Movement.State.IsGrounded && StunTime > 0 && _enableJumpOnStun)
         {
            jumpCache.SetJumpCache(JumpType.DoubleJump, GameplayController.GAMEPLAY_CONFIG.inputOptions.inputBufferTime * GameplayController.InputDeltaTime);
         }
         
      }
   }

   /// <summary>
   /// Top of an arc: a jumping character moves into the matching fall animation, and a stunned one
   /// gets its hurt pose from UpdateStunAnimApexReached.
   /// </summary>
   public void AirApexReached()
   {
      if (!Character.BehaviourState.IsStunned)
      {
         if (Character.BehaviourState.IsDoubleJumping)
         {
            Character.MovesHelper.JumpDoubleFall_Start();
         }
         else
         {
            Character.MovesHelper.JumpFall_Start();
         }
      }
      else
      {
         UpdateStunAnimApexReached();
      }

   }

   /// <summary>
   /// Landing drops the jump buffer. A hurt-falling character with no move stands up, with the
   /// stand-up chosen from its pelvis direction. Otherwise a move that cancels on landing ends, and
   /// a heavy or soft landing plays depending on whether the drop from the apex exceeded the
   /// small-jump height.
   /// </summary>
   public void OnGrounded()
   {


      BrawlerCharacter bc = Character;
      ClearJumpCache();
         if (bc.CurrentMove.Move == null && bc.MovesHelper.HurtFalling)
         {
            // Angle of the pelvis up vector from right, mapped into 0 to 360: when up.y is
            // negative it becomes 360 minus the angle. For example, up pointing straight down
            // gives 270, which cFront treats as front because it lies between 180 and 360.
            var angle = Vector3.Angle(new Vector3(bc.charPelvis.up.x, bc.charPelvis.up.y, 0f), Vector3.right);
            if (bc.charPelvis.position.y + bc.charPelvis.up.y < bc.charPelvis.position.y)
            {
               angle = 360f - angle;
            }

            bool cFront = angle > 180f && angle < 360f;
            bool turn = bc.MovesHelper.NeedsTurning();
            bc.MovesHelper.StandUp_Start(cFront, turn);
            BasicMoveInfo basicMove = bc.MovesHelper.BasicMoves.bm_standUp;
         }
         else
         {
            if (bc.CurrentMove.Move && bc.CurrentMove.Move.cancelMoveWhenLanding)
            {
               bc.KillCurrentMove(null,false);
               bc.ClearStoredMoves();
            }
            float verticalJumpDistanceDone =
               Mathf.Abs(bc.Movement.State.AirApexPosition.y - bc.Movement.CurrentPosition.y);

            // The threshold is the height a small jump reaches at this weight; for example,
            // falling 3 units from the apex with a small-jump height of 2 lands heavy.
            var jumpVariables =
               bc.Movement.GetJumpVars(bc.CharacterInfo.physics.weight, bc.CharacterInfo.physics.smallJumpForce);

            if (verticalJumpDistanceDone > jumpVariables.JumpHeight)
            {
               bc.MovesHelper.LandHeavy_Start();
            }
            else
            {
               bc.MovesHelper.LandSoft_Start();
            }
         }
         // Runs after every landing, hurt or not.
         bc.Movement.PreventFallOffPlatform();
   }

   /// <summary>
   /// Nearest other possessed character in front of this one's transform.forward, compared by
   /// squared distance; null when nobody is in front.
   /// </summary>
   internal BrawlerCharacter GetBestOpponent()
   {
      BrawlerCharacter bestOpponent = null;
      float minDistanceSqr = Mathf.Infinity;

      int count = GameplayController.Instance.CharacterControllers.Count;
      for (int i = 0; i < count; i++)
      {
         BrawlerCharacterController controller = GameplayController.Instance.CharacterControllers[i];
         if (controller.Character && controller != this)
         {
            Vector3 dirToPossibleOpponent = controller.Character.Movement.CurrentPosition - Character.Movement.CurrentPosition;
            // A positive dot product puts the other character in the half-space ahead of the
            // forward vector.
            if (UnityEngine.Vector3.Dot(dirToPossibleOpponent.normalized, Character.transform.forward) > 0)
            {
               float distanceSqr = dirToPossibleOpponent.sqrMagnitude;
               if (bestOpponent == null || distanceSqr < minDistanceSqr)
               {
                  minDistanceSqr = distanceSqr;
                  bestOpponent = controller.Character;
               }
            }
         }
      }
      return bestOpponent;
   }

   /// <summary>
   /// A positive time sets IsStunned; zero or less leaves the flag unchanged. StunnedFrames
   /// restarts either way.
   /// </summary>
   public void SetStunTime(float time)
   {
      this._stunTime = time;
      if (_stunTime > 0)
      {
         Character.BehaviourState.IsStunned = true;
      }
      Character.BehaviourState.StunnedFrames = 0;
   }

   /// <summary>
   /// Ends the stun once its time has run out and the character is grounded and not bouncing, or is
   /// in jump fall, either fall-down, or the launcher loop. The face-bounce and light-down hurt
   /// animations keep the stun. While the time is out, invincibility is switched off on each call.
   /// </summary>
   public void ApplyStun()
   {
      if (Character.Movement.State.IsGrounded && _stunTime <= 0 && !Character.Movement.State.IsBouncing ||
          (Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_jumpFall && _stunTime <= 0 ||
           Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_fallDownBack && _stunTime <= 0 ||
           Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_fallDownFront && _stunTime <= 0 ||
           Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_hurtKnockbackLauncherLoop && _stunTime <= 0))
      {
         if (Character.MovesHelper.BasicMoves.bm_hurtKnockbackDownFaceBounce !=
             Character.CurrentBasicMove && Character.MovesHelper.BasicMoves.bm_hurtLightDown != Character.CurrentBasicMove)
         {
            ReleaseStun();
            return;
         }
      }

      if (_stunTime <= 0)
      {
         Character.SetInvincibleState(false);
      }
   }

   /// <summary>
   /// Counts the stun down by one input step and one stunned frame per call; being grounded clears
   /// the meteor flag.
   /// </summary>
   public void DecreaseStunTime()
   {
      if (_stunTime > 0)
      {
         _stunTime -= GameplayController.InputDeltaTime;
         Character.BehaviourState.StunnedFrames++;
         if (Character.Movement.State.IsGrounded)
         {
            Character.BehaviourState.IsMeteorSmash = false;
         }
      }
   }

   /// <summary>
   /// Returns the character to a clean state after a knockout: cache, particles, jump buffer,
   /// moves, stun, air counters, combo counters, behaviour state, visual effects and forces.
   /// Deactivate runs before the flags are cleared.
   /// </summary>
   public void ResetCharacterFallout()
   {
      Character.cachedMoves.Clear();
      Character.StopKnockBackParticles();
      ClearJumpCache();
      Character.MovesHelper.KillCurrentBasicMove(false);
      Character.KillCurrentMove(null, false);
      if (Character.BehaviourState.IsStunned)
      {
         ReleaseStun();
      }

      Character.Deactivate();
      Character.Movement.State.IsBouncing = false;
      Character.Movement.State.AirApexReached = false;
      Character.Movement.LastLandedAt = GameplayController.Instance.GameplayTime;
      Character.Movement.ResetAirSpecialMovesCount();
      Character.BehaviourState.IsStunned = false;
      Character.BehaviourState.IsFlatDown = false;
      Character.BehaviourState.IsAirRolling = false;
      techingAllowed = true;
      _stunTime = 0f;
      comboHits = 0;
      comboDamage = 0f;
      Character.BehaviourState.Reset(Character);

      Character.CharacterMaterialFX.ResetAllCharacterFXtoDefaults();
      Character.ResetForces(true, true);
   }

   /// <summary>
   /// Ends the stun and picks the next pose. On the ground, a character laying, bouncing or
   /// hurt-falling stands up. One landing, standing up, light-bouncing or in the launcher loop
   /// keeps its animation, and anything else goes to Idle. In the air, a last hit at or above
   /// lightHurtLimit falls down and lighter hits use the jump fall. Poses change only while the
   /// character is enabled.
   /// </summary>
   public void ReleaseStun()
   {
      Character.StopKnockBackParticles();
      Character.Movement.State.IsBouncing = false;
      Character.BehaviourState.IsStunned = false;
      Character.BehaviourState.IsFlatDown = false;
      Character.BehaviourState.IsAirRolling = false;
      techingAllowed = true;
      _stunTime = 0f;
      Character.BehaviourState.StunnedFrames = 0;
      Character.BehaviourState.IsMeteorSmash = false;
      comboHits = 0;
      comboDamage = 0f;
      Character.Movement.ResetBounce();
      if (Character.enabled)
      {
         float hurtAngle = Character.GetOrientationAngle();
         // An orientation between 180 and 360 degrees selects the front stand-up variant.
         bool cFront = hurtAngle > 180f && hurtAngle < 360f;
         if (Character.Movement.State.IsGrounded)
         {
            if (Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_layingOnGround ||
                Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_bounceOnBack ||
                Character.CurrentBasicMove == Character.MovesHelper.BasicMoves.bm_bounceOnBelly ||
                Character.MovesHelper.HurtFalling) 
            {
               bool turn = Character.MovesHelper.NeedsTurning();
               Character.MovesHelper.StandUp_Start(cFront, turn);
               BasicMoveInfo basicMove = Character.MovesHelper.BasicMoves.bm_standUp;
            }
            else if (Character.CurrentBasicMove != Character.MovesHelper.BasicMoves.bm_landingHeavy &&
                     Character.CurrentBasicMove != Character.MovesHelper.BasicMoves.bm_landingSoft &&
                     Character.CurrentBasicMove != Character.MovesHelper.BasicMoves.bm_bounceLight &&
                     Character.CurrentBasicMove != Character.MovesHelper.BasicMoves.bm_standUp && 
                     Character.CurrentBasicMove != Character.MovesHelper.BasicMoves.bm_standUpReverse && 
                     Character.CurrentBasicMove != Character.MovesHelper.BasicMoves.bm_hurtKnockbackLauncherLoop)
            {
               Character.MovesHelper.Idle_Start();
            }
         }
         else
         {
            if (LastHitData.knockbackMagnitude >= GameplayController.GAMEPLAY_CONFIG.hitOptions.lightHurtLimit)
            {
               Character.MovesHelper.FallDown(hurtAngle);
            }
            else
            {
               Character.MovesHelper.JumpFall_Start();
            }
         }
      }
   }

   /// <summary>
   /// Jump buffer in seconds, where a negative time means empty. HasStoredJump reports only
   /// positive time, so a buffer aged to exactly 0 also counts as empty.
   /// </summary>
   protected class JumpCache
   {
      public JumpType jType;
      private float bufferTime = -1f;

      public bool HasStoredJump
      {
         get { return bufferTime > 0f; }
      }

      public void SetJumpCache(JumpType jt, float bTime)
      {
         jType = jt;
         bufferTime = bTime;
      }

      public void UpdateJumpCache(float time)
      {
         bufferTime -= time;
      }

      public void Clear()
      {
         bufferTime = -1f;
      }
   }

   /// <summary>
   /// Victim first, then the striking character or the projectile owner.
   /// </summary>
   public delegate void GetHitDelegate(BrawlerCharacter victim, BrawlerCharacter damageDealer);

   /// <summary>
   /// JumpStart buffers only NormalJump and DoubleJump; HandleJumpInput would clear a SmallJump
   /// buffer without jumping.
   /// </summary>
   protected enum JumpType
   {
      SmallJump = 0,
      NormalJump = 1,
      DoubleJump = 2
   }
}
