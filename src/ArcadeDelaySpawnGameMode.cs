/*
 * Keeps the higher-numbered AI fighters off the stage at the start of a match and brings them in
 * on countdown timers. On possession, slots 2 and up are deactivated with an opening wait of 30
 * seconds times (index − 1), so slot 2 waits 30 s and slot 3 waits 60 s. The respawn coroutine
 * counts each slot's timer down by the input delta every frame, drives the on-screen countdown,
 * then respawns the character, while slot 0 uses the standard respawn wait. When a fighter above
 * slot 0 falls out and no AI character is enabled, the waiting AI nearest to spawning has its
 * timer zeroed.
 */
using System.Collections;
using BeldeTec.Core;
using UnityEngine;

public class ArcadeDelaySpawnGameMode : ClassicGameMode
{
    /// <summary>
    /// Seconds added per slot to the opening wait, and also the floor for every later AI respawn
    /// wait.
    /// </summary>
    const float DEFAULT_RESPAWN = 30f;
    /// <summary>
    /// Remaining wait per player index, with room for eight slots. The countdown coroutine and the
    /// fallout handler share it, and the fallout handler can zero it to end a wait early.
    /// </summary>
    float[] _respawnTimer = new float[8];
    /// <summary>
    /// Starting wait per slot, used as the denominator for the fill ratio of the timer graphic.
    /// </summary>
    float[] _initialRespawnTimer = new float[8];

    protected override void Controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character)
    {
        base.Controller_OnPossess(bcc, character);

        int playerIdx = (int)bcc.Player.index;
        // Slots 0 and 1 spawn normally; only later slots start hidden.
        if (playerIdx > 1)
        {
            UIGameplayPlayerInfo playerUI = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)bcc.Player.index];
            playerUI.labelPlayerDamagePercent.gameObject.SetActive(false);

            bcc.Character.Deactivate();

            _respawnTimer[playerIdx] = DEFAULT_RESPAWN * (playerIdx - 1);
            _initialRespawnTimer[playerIdx] = _respawnTimer[playerIdx];
            
            // The wait is run through the inherited delayed-respawn routine, so both timer slots
            // are filled before this call.
            RespawnCharacterDelayed (bcc);
        }
    }

    protected override IEnumerator RespawnAndResetCharacterDelayed(BrawlerCharacterController bcc)
    {
        int playerIdx = (int)bcc.Player.index;
        if (playerIdx == 0)
        {
            // Let's just copy from ClassicGameMode
            yield return new WaitForGameTime (GameplayController.GAMEPLAY_CONFIG.hitOptions.timeToRespawnCharacterAfterDeath);
            RespawnAndResetCharacter (bcc);
        }
        else
        {
            // A wait under 30 s is raised to 30 while a longer opening wait is kept; a timer
            // zeroed by the fallout handler before this coroutine starts is raised back to 30
            // here.
            if (_respawnTimer[playerIdx] < DEFAULT_RESPAWN)
                _respawnTimer[playerIdx] = DEFAULT_RESPAWN;

            bcc.ResetDamagePercent();

            UIGameplayPlayerInfo playerUI = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[playerIdx];
            playerUI.labelPlayerDamagePercent.gameObject.SetActive(false);
            playerUI.labelTimer.transform.parent.gameObject.SetActive(true);
            playerUI.textureTimer.color = EntryPoint.GLOBAL_CONFIG.uiOptions.teamColors[bcc.Player.PlayerSetup.TeamIndex];
            int lastSecondsLeft = -1;
            while (_respawnTimer[playerIdx] > 0f)
            {
                _respawnTimer[playerIdx] -= GameplayController.InputDeltaTime;
                // Whole seconds left, rounded down: 29.5 s remaining shows as 29.
                int secondsLeft = Mathf.FloorToInt (_respawnTimer[playerIdx]);

                if (playerUI)
                {
                    // Label text and tick sound change only when the whole-second value changes,
                    // not every frame.
                    if (secondsLeft != lastSecondsLeft)
                    {
                        playerUI.labelTimer.text = secondsLeft.ToString();
                        lastSecondsLeft = secondsLeft;

                        // Ticks play for the last seconds, once the shown value is 5 or lower.
                        if (lastSecondsLeft < 6)
                            Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.secondsTickHeavy);
                    }

                    // The fill shrinks from 1 towards 0; e.g. 15 s left of a 60 s wait gives 0.25.
                    playerUI.textureTimer.fillAmount = _respawnTimer[playerIdx] / _initialRespawnTimer[playerIdx];
                }

                yield return null;
            }

            playerUI.labelTimer.transform.parent.gameObject.SetActive(false);
            playerUI.labelPlayerDamagePercent.gameObject.SetActive(true);

            RespawnAndResetCharacter(bcc);
        }
    }

    protected override void Character_OnCharacterFallout(DamageReceiver d)
    {
        base.Character_OnCharacterFallout(d);

        BrawlerCharacterController bcc = d as BrawlerCharacterController;
        int playerIdx = (int)bcc.Player.index;

        // If there is only 1 AI and he falls out..
        if (playerIdx > 0 && AliveAICount() == 0)
        {
            // Returns -1 when no AI with lives is waiting, and the check below then leaves every
            // timer alone.
            int aiToRespawn = GetAIWithMinRespawn();
            if (aiToRespawn > 0)
                _respawnTimer[aiToRespawn] = 0f;
        }
    }

    int GetAIWithMinRespawn()
    {
        float lastTimer = float.MaxValue;
        int aiIdx = -1;

        // Starts at 1 to skip slot 0. The list position is used directly as the timer slot, so
        // entry i is taken to be player index i. Only AIs with lives left and a positive timer
        // count; the smallest timer wins, and the first one found is kept on ties.
        for (int i = 1, cnt = GameplayController.Instance.CharacterControllers.Count; i < cnt; ++i)
        {
            BrawlerCharacterController ai = GameplayController.Instance.CharacterControllers[i];
            if (ai.Lives > 0 && _respawnTimer[i] > 0 && _respawnTimer[i] < lastTimer)
            {
                lastTimer = _respawnTimer[i];
                aiIdx = i;
            }
        }
        return aiIdx;
    }

    int AliveAICount()
    {
        int aliveAI = 0;
        // Counts controllers from position 1 on whose character component is enabled.
        for (int i = 1, cnt = GameplayController.Instance.CharacterControllers.Count; i < cnt; ++i)
        {
            if (GameplayController.Instance.CharacterControllers[i].Character.enabled)
                aliveAI++;
        }

        return aliveAI;
    }
}
