/*
 * Stock match with a time limit, on top of the classic mode, which handles lives. The clock counts
 * down the configured time on input updates while not paused. At time-out, each remaining player's
 * score is the controller count minus those alive plus their own lives; team scores are totaled,
 * and the match ends unless several teams tie for the top. Sudden death then drops the other
 * teams, respawns the tied players with one life at 300 damage, and ends when one team is left.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using Rewired;

public class TimedStockGameMode : ClassicGameMode
{
    private float _gameTimer = 0;
    /// <summary>
    /// Players still in the match; RestartGame clears it, so only controllers added afterwards are
    /// tracked, and players leave it when their lives reach 0 or in sudden death.
    /// </summary>
    protected List<BrawlerCharacterController> _players;
    protected bool _isSuddenDeath;
    protected bool _timeIsUp;

    private float _gameTime;
    private int _remainingSeconds;

    public override IEnumerator Initialize()
    {
        _gameTimer = 0;
        _players = new List<BrawlerCharacterController>();
        
       _gameTime = Singleton<MenuSelections>.Instance.GameTimeSeconds;
        
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());

        UIManager.Instance.uiGameplayManager.ToggleGameTimer(true);

        UIManager.Instance.uiGameplayManager.gameplayTimeLabelMsg.gameObject.SetActive(false);
        UIManager.Instance.uiGameplayManager.SetGameTimerScale(0.5f);
    }

    public override void RestartGame()
    {
        _isSuddenDeath = false;
        _timeIsUp = false;

        _players.Clear();
        
        UIManager.Instance.uiGameplayManager.ToggleGameTimer(true);
        _gameTimer = 0;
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

        if (_isSuddenDeath)
            return;

        if (_timeIsUp)
            return;

        // The clock only advances while gameplay is not paused.
        if (!GameplayController.Instance.Paused)
        {
            _gameTimer += GameplayController.InputDeltaTime;
            if (_gameTimer > _gameTime)
            {
                GameTimeOver();
            }
            else
            {
                // With a 90 second game and 30.4 seconds elapsed this gives 59, and the UI only
                // updates when that number changes.
                var total = Mathf.FloorToInt(_gameTime - _gameTimer);
                if (total != _remainingSeconds)
                {
                    if (UIManager.Instance && UIManager.Instance.uiGameplayManager)
                    {
                        UIManager.Instance.uiGameplayManager.UpdateGameTimer(total);
                    }
                    _remainingSeconds = total;
                }
            }
        }

    }

    protected virtual void GameTimeOver()
    {
        _timeIsUp = true;

        // Counts alive controllers among all controllers, not just _players, since knocked-out
        // players have already left the list.
        var totalPlayersAlive = GameplayController.Instance.CharacterControllers.Where(x => x.Lives > 0).Count();
        for (var i = 0; i < _players.Count; i++)
        {
            var controller = _players[i];
            // With 4 controllers and 2 alive, a player on 2 lives scores 4 - 2 + 2 = 4 and one on
            // 1 life scores 3, so more lives mean a higher score.
            controller.SetScore(GameplayController.Instance.CharacterControllers.Count - totalPlayersAlive + controller.Lives);
        }

        CalculateTeamScores();

        // Max throws on an empty sequence, so at least one player must remain in _players.
        var maxScore = _players.Select(x => x.statistics.playerStats.teamScore).Max();
        var teamsAtTie = _players.Where(x => x.statistics.playerStats.teamScore == maxScore).Select(x => x.Player.PlayerSetup.TeamIndex).Distinct();
        var isTie = teamsAtTie.Count() > 1;

        if (!isTie)
        {
            // Prevents ending a game that has already ended elsewhere.
            if (!GameModeHandler.Instance.GameplayEnded)
            {
                EndGame();
            }
        }
        else
        {
            _isSuddenDeath = true;
            GameplayController.UpdateGameSpeed(0.1f);
            // teamsAtTie stays a deferred query over _players and is re-evaluated whenever the
            // coroutine reads it.
            GameplayController.Instance.StartGameplayCoroutine(SetupSuddenDeath(teamsAtTie));
        }
    }

    protected virtual IEnumerator SetupSuddenDeath(IEnumerable<int> teamsAtTie)
    {
        yield return new WaitForGameTime(2f * Time.timeScale);

        GameplayController.UpdateGameSpeed(GameplayController.GAMEPLAY_CONFIG.gameSpeed);
        GameplayController.Instance.DisableAllProjectiles();

        // Walks backward so RemoveAt does not skip entries; players outside the tied teams lose
        // all lives and leave the camera.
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
        UIManager.Instance.uiGameplayManager.DeactivateCounterScaleTween();

        UIManager.Instance.uiGameplayManager.ToggleGameTimer(false);
        UIManager.Instance.uiGameplayManager.HideLiveMarkers();

        yield return null;

        for (var i = _players.Count - 1; i >= 0; i--)
        {
            var blr = _players[i];

            // Every tied player has exactly one life here, so each respawns at its start point
            // with damage set to 300.
            if (blr.Lives > 0)
            {
                var startPosition = PlayerStart.GetPlayerStart(blr.Player.index);
                blr.Character.RespawnCharacter(startPosition.position, startPosition.rotation, false);
                blr.ResetDamagePercent();
                blr.Damage = 300;
            }
        }
    }

    protected override void Character_OnCharacterFallout(DamageReceiver d)
    {
        var blr = d as BrawlerCharacterController;
        if (_isSuddenDeath)
        {
            var character = blr.Character;

            ProCamera2D.Instance.RemoveCameraTarget(character.transform, 0f);
            _players.Remove(blr);
            // Sudden-death lives are 1, so this takes the fallen player to 0.
            blr.Lives--;

            // Counted after the removal, so the fallen player is excluded.
            var totalPlayersAlive = _players.Where(x => x.Lives > 0).Count();
            var teamsLeft = _players.Select(x => x.Player.PlayerSetup.TeamIndex).Distinct().Count();
            // Later fallers score higher: with 4 controllers and 2 still alive, the fallen player
            // gets 4 - 2 + 5 = 7.
            blr.SetScore(GameplayController.Instance.CharacterControllers.Count - totalPlayersAlive + 5);

            var players = _players.Count;

            if (teamsLeft == 1 && !GameModeHandler.Instance.GameplayEnded)
            {
                for (var i = 0; i < _players.Count; i++)
                {
                    // Survivors score 10 more than the player who just fell, e.g. 17 against 7.
                    _players[i].SetScore(GameplayController.Instance.CharacterControllers.Count - totalPlayersAlive + 5 + 10);
                }
                EndGame();
            }
        }
        else
        if(!_timeIsUp)
        {
            // The classic base handles lives and respawns; a player it leaves at 0 lives is
            // dropped from _players, so time-out scoring skips them.
            base.Character_OnCharacterFallout(d);

            if (blr.Lives == 0)
            {
                _players.Remove(blr);
            }
        }
    }
}
