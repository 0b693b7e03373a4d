/*
 * Sets up the arcade final battle on the timed-stock rules and gives the extra fighters weaker
 * starting states that depend on the tower. On the easy and medium towers, slots 3 and 4 start
 * with raised damage, and slots 2 to 4 get fewer lives. Damage is applied on possession and again
 * after every respawn, while lives are set only on possession.
 */
using BeldeTec.Core;
using UnityEngine;

public class ArcadeFinalBattleGameMode : TimedStockGameMode
{
    ArcadeModeManager.Tower _currentTower;

    public ArcadeFinalBattleGameMode() : base()
    {
        // During replay playback the tower stored with the replay replaces the live one, so the
        // minion setup matches the recorded match.
        _currentTower = ArcadeModeManager.CurrentTower;

        if (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording)
        {
            _currentTower = (ArcadeModeManager.Tower) GameplayController.Instance.MatchReplay.MatchReplayMeta.arcadeTower;
        }

    }

    protected override void RespawnAndResetCharacter(BrawlerCharacterController bcc)
    {
        // Runs after the base reset so the raised damage replaces whatever damage the reset left.
        base.RespawnAndResetCharacter(bcc);

        if (bcc && bcc.Character)
        {
            SetStartingDamageForMinion(bcc);
        }
    }

    protected override void Controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character)
    {
        base.Controller_OnPossess(bcc, character);

        SetStartingDamageForMinion(bcc);
        SetStartingStockForMinion(bcc);
    }

    //==========================================================
    // Private Methods
    //==========================================================

    void SetStartingDamageForMinion(BrawlerCharacterController bcc)
    {
        // Change starting damage for the ARCADE FINAL BATLE for the minions
        if (bcc.Player.index == PlayerIndex.Player3 || bcc.Player.index == PlayerIndex.Player4)
        {
            // Other towers keep the damage set by the base mode.
            if (_currentTower == ArcadeModeManager.Tower.EASY)
            {
                bcc.Damage = 100;
            }
            else if (_currentTower == ArcadeModeManager.Tower.MEDIUM)
            {
                bcc.Damage = 50;
            }
        }
    }

    void SetStartingStockForMinion(BrawlerCharacterController bcc)
    {
        // Player 2 drops to 2 lives only on the easy tower; Players 3 and 4 get 1 life on easy and
        // 2 on medium, and any other tower keeps the base stock.
        if (bcc.Player.index == PlayerIndex.Player2 && _currentTower == ArcadeModeManager.Tower.EASY)
        {
            bcc.Lives = 2;
        }
        else if (bcc.Player.index == PlayerIndex.Player3 || bcc.Player.index == PlayerIndex.Player4)
        {
            if (_currentTower == ArcadeModeManager.Tower.EASY)
            {
                bcc.Lives = 1;
            }
            else if (_currentTower == ArcadeModeManager.Tower.MEDIUM)
            {
                bcc.Lives = 2;
            }
        }
    }

    bool IsMinionAI(BrawlerCharacterController bcc)
    {
        // Walks the eight setup slots in order, counting the playing AI setups, and returns true
        // when the setup of bcc, compared by reference, is the second such AI or a later one.
        int ct = 0;
        for (int i = 0; i < 8; ++i)
        {
            PlayerSetup setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            if (setup.IsPlaying && setup.ControlledBy == CharacterControllerType.AI)
            {
                ct++;

                if (ct > 1 && (object)bcc.Player.PlayerSetup == (object)setup)    // Minions are the players with index >= 2
                    return true;    // This controller represents a minion
            }
        }

        return false;
    }
}
