/*
 * Base timed match. A timer advanced on input updates counts down from the configured game time
 * and refreshes the on-screen seconds whenever the whole-second value changes. At time-out, each
 * player's score becomes minus their death count and team scores are totaled. The match ends
 * unless several teams share the top score outside Party mode; then sudden death removes the other
 * teams and respawns the tied players at 300 damage with one life, ending once one team remains.
 * Outside sudden death, fallouts respawn with a delay until time is up.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class TimedGameMode : BaseGameMode
{
    protected float _gameTimer = 0;
    /// <summary>
    /// Players still in contention: filled by AddController and pruned in sudden death, so it can
    /// hold fewer entries than there are controllers.
    /// </summary>
    protected List<BrawlerCharacterController> _players;
    protected bool _isSuddenDeath;
    protected bool _timeIsUp;
    
    protected float _gameTime;
    /// <summary>
    /// Last whole second shown on the timer, kept so the display is redrawn only when it changes.
    /// </summary>
    protected int _remainingSeconds;

    public TimedGameMode() : base() { }

    public override IEnumerator Initialize()
    {
        _players = new List<BrawlerCharacterController>(4);

        if (GameplayController.DEBUG.AIStressTest)
        {
            // The stress-test length is given in minutes, so 2 minutes gives 120 seconds.
            _gameTime = GameplayController.DEBUG.AiStressTestLengthMinutes * 60;
        }
        else
        {
            _gameTime = Singleton<MenuSelections>.Instance.GameTimeSeconds;
        }

        UIManager.Instance.uiGameplayManager.ToggleGameTimer(true);
        UIManager.Instance.uiGameplayManager.gameplayTimeLabelMsg.gameObject.SetActive(false);

        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());
    }

    public override void RestartGame()
    {
        _isSuddenDeath = false;
        _timeIsUp = false;
        _gameTimer = 0;
        for (var index = 0; index < _players.Count; index++)
        {
            var controller = _players[index];

            controller.ResetDamagePercent();
            // Every tracked player restarts with one life and damage reset.
            controller.Lives = 1;
        }

        UIManager.Instance.uiGameplayManager.HideLiveMarkers();
        UIManager.Instance.uiGameplayManager.gameplayTimeLabelMsg.gameObject.SetActive(false);
    }

    public override void SetupGame() 
    {
        RestartGame(); 
    }

    public override void AddController(BrawlerCharacterController bcc)
    {
        base.AddController(bcc);

        _players.Add(bcc);
    }
    public override void RemoveController(BrawlerCharacterController bcc)
    {
        _players.Remove(bcc);
        base.RemoveController(bcc);
    }

    public override void DoInputUpdate()
    {
        base.DoInputUpdate();

        // Checked after the base update, so the base still runs once gameplay ends while the timer
        // stops.
        if (GameModeHandler.Instance.GameplayEnded)
            return;

        if (_isSuddenDeath) { return; }

        if (_timeIsUp) { return; }
        
        _gameTimer += GameplayController.InputDeltaTime;
        // Strictly greater: a 60 second game ends only once the timer passes 60.0.
        if (_gameTimer > _gameTime)
        {
            GameTimeOver();
        }
        else
        {
            // Flooring drops the display by one as soon as a second starts: 0.2 seconds into a 60
            // second game it shows 59.
            var total = Mathf.FloorToInt(_gameTime - _gameTimer);
            if (total != _remainingSeconds)
            {
                TickTimer(total);
            }
        }
    }

    protected override void Character_OnCharacterFallout(DamageReceiver dr)
    {
        var blr = dr as BrawlerCharacterController;
        // In sudden death, a fallout eliminates the player with no respawn: the player leaves the
        // camera and the list and gains one point.
        if (_isSuddenDeath)
        {
            var cc = blr.Character;

            ProCamera2D.Instance.RemoveCameraTarget(cc.transform, 0f);
            _players.Remove(blr);

            blr.SetScore(blr.statistics.playerStats.gameScore + 1);

            var players = _players.Count;
            // Counts distinct team indexes among the remaining players; teams 0, 0 and 1 give 2,
            // so the match goes on, and an empty list gives 0, which does not end it either.
            var teamsLeft = _players.Select(x => x.Player.PlayerSetup.TeamIndex).Distinct().Count();

            if (teamsLeft == 1 && !GameModeHandler.Instance.GameplayEnded)
            {
                for (var i = 0; i < _players.Count; i++)
                {
                    _players[i].SetScore(_players[i].statistics.playerStats.gameScore + 2);
                }
                EndGame();
            }
        }
        else
        if(!_timeIsUp)
        {
            RespawnCharacterDelayed(blr);
        }
    }
    
    protected virtual void TickTimer(int seconds)
    {
        if (UIManager.Instance && UIManager.Instance.uiGameplayManager)
        {
            UIManager.Instance.uiGameplayManager.UpdateGameTimer(seconds);
        }

        _remainingSeconds = seconds;
    }

    protected virtual void GameTimeOver()
    {
        _timeIsUp = true;

        for (var i = 0; i < _players.Count; i++)
        {
            var controller = _players[i];
            // A player with 2 deaths scores -2, so fewer deaths rank higher.
            controller.SetScore(-1 * controller.statistics.playerStats.deadCount);
        }

        CalculateTeamScores();

        // Max throws on an empty sequence, so _players must hold at least one controller here.
        var maxScore = _players.Select(x => x.statistics.playerStats.teamScore).Max();
        // Ties are counted by team: two players of one team at the top count once, so a tie needs
        // two distinct teams, e.g. -1 and -1 on teams 0 and 1.
        var teamsAtTie = _players.Where(x => x.statistics.playerStats.teamScore == maxScore).Select(x => x.Player.PlayerSetup.TeamIndex).Distinct();
        var isTie = teamsAtTie.Count() > 1;

        // Party mode always ends when time runs out, even with a tie.
        if (!isTie || Singleton<MenuSelections>.Instance.GameMode == GameMode.Party)
        {
            EndGame();
        }
        else
        {
            _isSuddenDeath = true;
            GameplayController.UpdateGameSpeed(0.1f);
            // teamsAtTie is a deferred LINQ query, so the coroutine re-evaluates it against
            // _players every time it enumerates it.
            GameplayController.Instance.StartGameplayCoroutine(SetupSuddenDeath(teamsAtTie));
        }
    }

    private IEnumerator SetupSuddenDeath(IEnumerable<int> teamsAtTie)
    {
        yield return new WaitForGameTime(2f * Time.timeScale);

        // Restores normal speed from the gameplay config after the slowed pause.
        GameplayController.UpdateGameSpeed(GameplayController.GAMEPLAY_CONFIG.gameSpeed);
        GameplayController.Instance.DisableAllProjectiles();

        // Walks backward so RemoveAt does not skip the next player.
        for (var i = _players.Count - 1; i >= 0; i--)
        {
            var blr = _players[i];
            blr.ResetCharacterFallout();

            if (!teamsAtTie.Contains(blr.Player.PlayerSetup.TeamIndex))
            {
                var cc = blr.Character;
                ProCamera2D.Instance.RemoveCameraTarget(cc.transform, 0f);

                blr.Lives = 0;
                _players.RemoveAt(i);
            }
            else
            {
                blr.Lives = 1;
            }
        }

        UIManager.Instance.uiGameplayManager.gameplayTimeLabelMsg.text = Localization.Get("SUDDEN_DEATH");
        UIManager.Instance.uiGameplayManager.gameplayTimeLabelMsg.gameObject.SetActive(true);
        UIManager.Instance.uiGameplayManager.ToggleGameTimer(false);
        UIManager.Instance.uiGameplayManager.DeactivateCounterScaleTween();

        // Waits one frame between removing eliminated players and respawning the tied ones.
        yield return null;

        for (var i = _players.Count - 1; i >= 0; i--)
        {
            var blr = _players[i];

            // Only tied players remain in the list with Lives above 0, so each respawns at its own
            // start point with 300 damage.
            if (blr.Lives > 0)
            {
                var startPosition = PlayerStart.GetPlayerStart(blr.Player.index);
                blr.Character.RespawnCharacter(startPosition.position, startPosition.rotation, false);
                blr.ResetDamagePercent();
                blr.Damage = 300;
            }
        }
    }
}
