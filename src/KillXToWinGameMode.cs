/*
 * Ends a timed match once any character reaches KillsToWin kills, five unless a subclass overrides
 * it. Each fallout copies every controller's kill count into its score and the gameplay UI, then
 * either ends the game or schedules the fallen character's respawn. When a fall has no opponent
 * credited, the damage at that moment is stored in a dictionary so RespawnAndResetCharacter can
 * restore it. At time over with no one above zero, scores are rewritten from falls and damage
 * before the game ends.
 */
using UnityEngine;
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections.Generic;

public class KillXToWinGameMode : TimedGameMode
{
    private Dictionary<BrawlerCharacterController, int> suicideWithDamage = new Dictionary<BrawlerCharacterController, int>();
    protected virtual int KillsToWin { get { return 5; } }
    protected override float EndGameTimeout { get { return 1.5f; } }
    protected virtual bool ApplySuicideDamage { get { return true; } }

    public override System.Collections.IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());

        // Read after the base setup, so a subclass override of KillsToWin, such as 3, sets the UI
        // maximum.
        BaseMenuController<InGameMenuController>.Instance.uiGameplay.SetMaxScores(KillsToWin);
    }

    protected override void SetupCharacters()
    {
        base.SetupCharacters();

        UIManager.Instance.uiGameplayManager.HideLiveMarkers();
    }

    protected override void Controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character)
    {
        base.Controller_OnPossess(bcc, character);

        bcc.Lives = 1;
    }

    protected override void Character_OnCharacterFallout(DamageReceiver d)
    {
        var hasWinner = false;

        BrawlerCharacterController bcc = d as BrawlerCharacterController;

        if (!GameModeHandler.Instance.GameplayEnded)
        {
            for (int i = 0; i < GameplayController.Instance.CharacterControllers.Count; i++)
            {
                BrawlerCharacterController controller = GameplayController.Instance.CharacterControllers[i];
                var score = controller.statistics.playerStats.killCount;

                // Any controller at or past the target flags a winner, but the loop keeps going so
                // every score is updated before the game ends.
                if (score >= KillsToWin)
                {
                    hasWinner = true;
                }

                controller.statistics.playerStats.SetScore(score);

                BaseMenuController<InGameMenuController>.Instance.uiGameplay.SetScore(controller.Player, score);
            }

            if (hasWinner)
            {
                this.EndGame();
            }
            else
            {
                // A null last opponent marks the fall as self-inflicted. Dictionary.Add throws on
                // a duplicate key, so the entry must be consumed by the respawn before the same
                // controller falls again.
                if (ApplySuicideDamage && bcc._lastOpponentHitBy == null)
                {
                    suicideWithDamage.Add(bcc, bcc.Damage);
                }

                this.RespawnCharacterDelayed(bcc);
            }
        }
    }

    protected override void RespawnAndResetCharacter(BrawlerCharacterController bcc)
    {
        base.RespawnAndResetCharacter(bcc);

        // if sucide
        if (ApplySuicideDamage && suicideWithDamage.ContainsKey(bcc))
        {
            // Runs after the base reset so the saved value wins: falling alone at 80 damage
            // respawns at 80.
            bcc.Damage = suicideWithDamage[bcc];

            suicideWithDamage.Remove(bcc);
        }
    }

    protected override void GameTimeOver()
    {
        if (!GameModeHandler.Instance.GameplayEnded)
        {
            int myMax = 0;
            List<int> winners = new List<int>();

            // score check
            for (int i = 0; i < this._players.Count; i++)
            {
                int otherScore = _players[i].statistics.playerStats.gameScore;
                if (otherScore > myMax)
                {
                    myMax = otherScore;
                    winners.Clear();
                    winners.Add(_players[i].Player.PlayerSetup.TeamIndex);

                }
                else if (otherScore == myMax)
                {
                    winners.Add(_players[i].Player.PlayerSetup.TeamIndex);
                }
            }

            // myMax starts at zero, so a round where every score is zero or below takes this
            // branch.
            if (myMax == 0)
            {
                // equal score, let's sort by falls
                // *1000 will put the falls in front of relevance
                for (int i = 0; i < this._players.Count; i++)
                {
                    // Each fall outweighs up to 999 damage: 1 fall at 80 damage gives -1080 and 2
                    // falls at 35 give -2035, so fewer falls score higher and damage only
                    // separates equal fall counts.
                    _players[i].statistics.playerStats.gameScore = -(_players[i].statistics.playerStats.fallCount * 1000 + _players[i].Damage);
                }
            }


            Singleton<AudioManager>.Instance.PlaySound(GameModeHandler.Instance.victorySound, Singleton<AudioManager>.Instance.soundtrackAudioSource, 0, 1, 1, 1);

            GameplayController.UpdateGameSpeed(.1f);

            this.EndGame();
        }


    }
    protected override void TickTimer(int seconds)
    {
        base.TickTimer(seconds);

        // Runs after base.TickTimer; the tick plays on every call while five or fewer seconds
        // remain.
        if (_remainingSeconds <= 5)
        {
            Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.secondsTick, null, 0f);
        }
    }
}
