/*
 * Drives a computer-controlled brawler. Initialize adds an AIInput component before base
 * initialization runs. Possess picks a difficulty and a startup behaviour from the game mode, then
 * gives the character's stats to the input's pathfinding agent. The chosen behaviour is looked up
 * in the character's instruction set and handed to AIInput.Setup, and UnPossess destroys the
 * pathfinding agent before the base release.
 */
using UnityEngine;

public class AIController : BrawlerCharacterController
{
	private AIDifficultySettings difficulty;
	public AIDifficultySettings Difficulty
	{
		get
		{
			return difficulty;
		}
		set
		{
			// Assigning the same settings object again skips the UpdateDifficulty call on
			// Input.FuzzyAI.
			if (value != difficulty)
			{
				difficulty = value;
				Input.FuzzyAI.UpdateDifficulty();
			}
		}
	}

	public AIInput Input
	{
		get
		{
			return (base.Input as AIInput);
		}
	}

    public override void Initialize(Player p)
    {
        if (_initialized)
        {
            return;
        }
        // The component is added before base.Initialize, so _input is already set when the base
        // code runs, and the Input property casts it back to AIInput.
        _input = gameObject.AddComponent<AIInput>();
        base.Initialize(p);
    }

    public override void Possess(BrawlerCharacter character)
	{
		base.Possess(character);
		if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice)
		{
			// Practice ignores the player's CPU setting, always using GetAiDifficulty(7) and the
			// Stand behaviour. The field is assigned directly, so the property's UpdateDifficulty
			// call is not made here.
			difficulty = GameplayController.GAMEPLAY_CONFIG.aiOptions.GetAiDifficulty(7);
			this.SetupAiBehaviour(AIBehavior.Stand);
		}
		else
		{
			this.difficulty = GameplayController.GAMEPLAY_CONFIG.aiOptions.GetAiDifficulty(character.Player.PlayerSetup.CpuDifficulty);
			if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Party)
			{
				if (Singleton<MenuSelections>.Instance.CurrentPartyMode == PartyGameMode.GoldenBelt)
				{
					this.SetupAiBehaviour(AIBehavior.GoldenBelt);
				}
				else
				{
					this.SetupAiBehaviour(this.difficulty.startupBehavior);
				}
			}
			else
			{
				this.SetupAiBehaviour(this.difficulty.startupBehavior);
			}
		}
		Input.PathFindingAgent.SetCharacterStats(character);
		CustomTargetPoint = character.XFrom.position;
	}

	public void SetupAiBehaviour(AIBehavior aiBehaviour)
	{
		AIInfo instructions = null;
		// Linear search where the first entry with a matching behavior wins; if none match, or the
		// match is not an AIInfo, null goes to SetupAiInfo.
		for (int index = 0; index < Character.CharacterInfo.aiInstructionsSet.Length; index++)
		{
			if (Character.CharacterInfo.aiInstructionsSet[index].behavior == aiBehaviour)
			{
				instructions = Character.CharacterInfo.aiInstructionsSet[index].aiInfo as AIInfo;
				break;
			}
		}
		SetupAiInfo(instructions);
	}

	public void SetupAiInfo(AIInfo aiInfo)
	{
		Input.Setup(this, aiInfo);
	}

	public override void UnPossess()
	{
		if (Input.PathFindingAgent != null)
		{
			// Destroy removes the agent at the end of the frame, while DestroyImmediate removes it
			// at once.
			if (this._isDestroying)
			{
				Object.Destroy(Input.PathFindingAgent);
			}
			else
			{
				Object.DestroyImmediate(Input.PathFindingAgent);
			}
		}
		base.UnPossess();
	}
}
