/*
 * Base for the timed single-player modes, built on TimedGameMode. Initialize writes the subclass's
 * GetGameTimeSeconds into the menu selections before the timed base reads them. When time runs
 * out, a mode whose IsWinConditionAccomplished holds reports its kill score to
 * SinglePlayerManager, and then the game slows and ends. Subclasses choose the time, the win rule
 * and how many AI opponents SpawnEnemies sets up; fallouts do nothing at this level, so subclasses
 * must handle respawns.
 */
using System.Collections;
using UnityEngine;

public class SinglePlayerGameMode : TimedGameMode
{
    /// <summary>
    /// Raised by subclasses on each AI fallout and multiplied by KillScoreValue when time runs out.
    /// </summary>
    protected int _killCount;

    /// <summary>
    /// Pool that SpawnEnemies draws each opponent's character from; each pick is independent, so
    /// repeats are possible.
    /// </summary>
    private static readonly CharacterID[] CpuCharacters = new CharacterID[] {
        CharacterID.cat, CharacterID.frog,
        CharacterID.walrus, CharacterID.hawk,
        CharacterID.drifter, CharacterID.wrestler
    };
    
    public override IEnumerator Initialize()
    {
        // The value is narrowed to short, so the configured time must fit in short's range.
        Singleton<MenuSelections>.Instance.GameTimeSeconds = (short)GetGameTimeSeconds();
        
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());
 
        Debug.LogError("SinglePlayerGameMode " + this);
    }
    
    protected override void GameTimeOver()
    {
        // Prevents ending the game a second time if gameplay has already ended another way.
        if (!GameModeHandler.Instance.GameplayEnded)
        {
            // A won mode counts towards the run, each kill scoring the config's kill value.
            if (IsWinConditionAccomplished())
            {
                Singleton<SinglePlayerManager>.Instance.CompleteCurrentGameMode(_killCount * Singleton<SinglePlayerManager>.Instance.CONFIG.KillScoreValue);
            }
            GameplayController.UpdateGameSpeed(0.1f);
            EndGame();
        }
    }

    protected override void Controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character)
    {
        base.Controller_OnPossess(bcc, character);
    }

    public override void DoInputUpdate()
    {
        // Skips the base update entirely once gameplay ends, so the timer stops advancing too.
        if (GameModeHandler.Instance.GameplayEnded)
        {
            return;
        }
        
        base.DoInputUpdate();
    }

    protected override void Character_OnCharacterFallout(DamageReceiver dr)
    {
    }

    protected virtual int GetGameTimeSeconds()
    {
        return 1;
    }

    protected virtual void SpawnEnemies()
    {
        
    }

    protected void SpawnEnemies(int opponentCount, int cpuDifficulty)
    {
        // Opponents fill setup slots 1 through opponentCount; slot 0 is left untouched.
        var index = 1;

        for (var i = 0; i < opponentCount; i++)
        {
            PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(index);
            // Multiplying by Length and flooring gives every entry an equal share; with six entries,
            // 0.99 gives floor(5.94) = 5, and a value of exactly 1.0 takes the last entry too.
            playerSetup.CharacterId = CpuCharacters[Mathf.Min(Mathf.FloorToInt(GameplayController.Instance.Randoms.GetGenericRandom() * CpuCharacters.Length), CpuCharacters.Length - 1)].ToString();
            playerSetup.ColorIndex = 0;
            playerSetup.ControlledBy = CharacterControllerType.AI;
            playerSetup.CpuDifficulty = cpuDifficulty;
            playerSetup.TeamIndex = 1;
            playerSetup.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
            playerSetup.SetPlayerEquippedItemsFromProgress();
            // Runs after TeamIndex is set to 1, so the color is validated against the opponents'
            // team.
            playerSetup.ColorIndex = PlayerSetup.ValidateColorIndex(index, playerSetup.ColorIndex, playerSetup.TeamIndex, false, false, false);
            
            index++;
        }
    }

    protected virtual bool IsWinConditionAccomplished()
    {
        return false;
    }
}
