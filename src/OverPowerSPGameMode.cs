/*
 * Runs a timed single-player mode in which only one AI opponent fights at a time while the other
 * AI controllers wait, deactivated, in a queue. Initialize first lets the base set the game time
 * from OP_PlayTimeSeconds, then creates the queue and spawns three AI opponents at difficulty 3.
 * When each AI controller is possessed, the first one becomes active and later ones are
 * deactivated, have their damage reset and are queued. When the active AI falls out, it swaps
 * places with the head of the queue and the kill counter goes up, so opponents rotate in order; a
 * human who falls out is simply respawned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverPowerSPGameMode : SinglePlayerGameMode
{
    private BrawlerCharacterController _activeCharacterController;
    /// <summary>
    /// Waiting AI controllers in arrival order: each fallout takes the head of the queue and puts
    /// the fallen controller at the tail.
    /// </summary>
    private Queue<BrawlerCharacterController> _deactivatedControllers;
    
    protected override int GetGameTimeSeconds()
    {
        return Singleton<SinglePlayerManager>.Instance.CONFIG.OP_PlayTimeSeconds;
    }

    public override IEnumerator Initialize()
    {
        // The base call must finish first, because it writes GetGameTimeSeconds into the menu
        // selections before the timed base reads them.
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());
        
        _deactivatedControllers = new Queue<BrawlerCharacterController>(2);
        
        SpawnEnemies();
    }
    
    protected override bool IsWinConditionAccomplished()
    {
        // Reaching the configured kill count exactly is enough; the check runs when the timer
        // expires.
        return _killCount >= Singleton<SinglePlayerManager>.Instance.CONFIG.OP_KillsRequired;
    }

    protected override void SpawnEnemies()
    {
        SpawnEnemies(3, 3);
    }
    
    protected override void Controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character)
    {
        base.Controller_OnPossess(bcc, character);

        var controllerIndex = (int)bcc.Player.index;
        if (bcc.Player.PlayerSetup.ControlledBy == CharacterControllerType.AI)
        {
            // Only the first AI possessed stays active; any later one is hidden and queued with
            // its damage cleared, so it enters fresh when its turn comes.
            if (_activeCharacterController != null)
            {
                var playerInfo = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)bcc.Player.index];
                
                bcc.Character.Deactivate();
                bcc.ResetDamagePercent();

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

                // The queue must hold a waiting controller here, since Dequeue throws on an empty
                // queue.
                _activeCharacterController = _deactivatedControllers.Dequeue();
                RespawnAndResetCharacter(_activeCharacterController);
                
                playerInfo = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)_activeCharacterController.Player.index];

                // Enqueuing the fallen controller after dequeuing keeps the rotation: with A
                // active and the queue holding [B, C], A falling out makes B active and leaves [C,
                // A].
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
}
