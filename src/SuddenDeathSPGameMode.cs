/*
 * Timed single-player mode in which every fighter fights at high damage. One AI opponent is active
 * while the others wait, deactivated, in a queue; each AI fallout swaps in the next opponent and
 * counts a kill. The time limit and required kills come from the SD_ config values. RestartGame
 * sets every controller to 300 damage and adds 50 rage, and every respawn through
 * RespawnAndResetCharacter sets 300 damage and removes 100 rage before adding 50.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SuddenDeathSPGameMode : SinglePlayerGameMode
{
    private BrawlerCharacterController _activeCharacterController;
    private Queue<BrawlerCharacterController> _deactivatedControllers;
    
    protected override int GetGameTimeSeconds()
    {
        return Singleton<SinglePlayerManager>.Instance.CONFIG.SD_PlayTimeSeconds;
    }

    public override IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());
        
        // Created only after the base setup finishes; queueing controllers on possess depends on
        // it existing.
        _deactivatedControllers = new Queue<BrawlerCharacterController>(2);
        
        SpawnEnemies();
    }

    protected override bool IsWinConditionAccomplished()
    {
        return _killCount >= Singleton<SinglePlayerManager>.Instance.CONFIG.SD_KillsRequired;
    }

    protected override void SpawnEnemies()
    {
        SpawnEnemies(3, 3);
    }

    public override void RestartGame()
    {
        base.RestartGame();

        foreach (var controller in GameplayController.Instance.CharacterControllers)
        {
            // Runs after base.RestartGame has reset damage, so 300 wins; it applies to every
            // character controller, humans included.
            controller.Damage = 300;
            controller.AddRage(50);
        }
    }

    protected override void Controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character)
    {
        base.Controller_OnPossess(bcc, character);

        var controllerIndex = (int)bcc.Player.index;
        if (bcc.Player.PlayerSetup.ControlledBy == CharacterControllerType.AI)
        {
            if (_activeCharacterController != null)
            {
                var playerInfo = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)bcc.Player.index];
                
                // Damage is not reset here, because RespawnAndResetCharacter sets it to 300 when
                // this controller is brought back.
                bcc.Character.Deactivate();

                _deactivatedControllers.Enqueue(bcc);
            }
            else
            {
                _activeCharacterController = bcc;
            }
        }
    }

    protected override void Character_OnCharacterFallout(DamageReceiver d)
    {
        base.Character_OnCharacterFallout(d);
        
        var characterController = (BrawlerCharacterController)d;
        if (characterController != null)
        {
            if (characterController.Player.PlayerSetup.ControlledBy == CharacterControllerType.AI)
            {
                var playerInfo = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)characterController.Player.index];

                characterController.Character.Deactivate();

                // The queue must hold a waiting controller, since Dequeue throws when it is empty.
                // With A active and the queue holding [B, C], A falling out leaves B active and
                // [C, A] queued.
                _activeCharacterController = _deactivatedControllers.Dequeue();
                RespawnAndResetCharacter(_activeCharacterController);

                playerInfo = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)_activeCharacterController.Player.index];

                _deactivatedControllers.Enqueue(characterController);
                _killCount++;

                Debug.LogError("Character_OnCharacterFallout New: "+ _activeCharacterController.Player.index + " Old: " + characterController.Player.index);
            }
            else
            {
                RespawnAndResetCharacter(characterController);
            }
        }
    }
    
    /// <summary>
    /// Called both for the incoming AI and for a fallen human, so both come back at 300 damage.
    /// </summary>
    protected override void RespawnAndResetCharacter(BrawlerCharacterController bcc)
    {
        base.RespawnAndResetCharacter(bcc);

        // Unity's object checks skip the extra setup when the controller or its character is
        // missing or destroyed.
        if (bcc && bcc.Character)
        {
            bcc.Damage = 300;
            // Removing 100 before adding 50 keeps any stored rage from adding on top of the 50.
            bcc.RemoveRage(100);
            bcc.AddRage(50);
        }
    }
}
