using System.Collections;
using HutongGames.PlayMaker;
using UnityEngine;

public class SpawnCharacter : InputFrameFSMAction
{
	/// <summary>
	/// The character identifier.
	/// </summary>
	[RequiredField]
	public FsmString characterId;

	/// <summary>
	/// The index of the player.
	/// </summary>
	[RequiredField]
	public FsmInt playerIndex;

	/// <summary>
	/// Is the player we are spawning AI ?
	/// </summary>
	[RequiredField]
	public FsmBool ai;

	/// <summary>
	/// The AI's difficulty.
	/// </summary>
	[DefaultValue(Value = 3)]
	public FsmInt aiDifficulty;

	/// <summary>
	/// The AI's behaviour.
	/// </summary>
	[ObjectType(typeof(AIBehavior))]
	public FsmEnum aiBehaviour;

	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject saveToVariable;

	[HutongGames.PlayMaker.Tooltip("Players input device will be used for text formatting")]
	public FsmBool isMainPlayer;

	/// <summary>
	/// Finishing happens inside the coroutine, so the state waits until the character is fully set
	/// up.
	/// </summary>
	public override void InputOnEnter()
	{
		StartCoroutine(InputOnEnterCR());
		return;
	}

	IEnumerator InputOnEnterCR()
	{
		PlayerIndex pIndex = (PlayerIndex)playerIndex.Value;
		CharacterControllerType controlledBy = ai.Value ? CharacterControllerType.AI : CharacterControllerType.Player;

		// Setup player data for new PlayerSetup system
		PlayerSetup p = Singleton<MenuSelections>.Instance.GetPlayerSetup(pIndex);
		p.ControlledBy = controlledBy;
		// AI players are always marked as using a joystick; humans take their real Rewired device
		// state.
		p.UsingJoystick = p.ControlledBy == CharacterControllerType.AI ? true : Singleton<JoystickMapper>.Instance.IsUsingJoystick(p.RewiredPlayer);
		p.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
		p.SetPlayerEquippedItemsFromProgress();

		// Spawn player controller
		BrawlerCharacterController bcc = GameModeHandler.Instance.SpawnCharacterController(pIndex, controlledBy);
		// Set lives to 1 to allow correct stats saving
		bcc.Lives = 1;
		// Character assignment must finish before the AI setup below, which casts the spawned
		// controller.
		yield return StartCoroutine(GameModeHandler.Instance.SetCharacterForPlayer(pIndex, characterId.Value, 0, true));

        // If a load began meanwhile, the method stops without finishing, so later steps do not
        // touch a controller that is being torn down.
        if (EntryPoint.Instance.IsLoading)
        {
            yield break;
        }
		if(ai.Value)
		{
			// The cast assumes SpawnCharacterController returns an AIController whenever
			// controlledBy is AI.
			AIController tmp_AIController = (AIController)bcc;
			tmp_AIController.SetupAiBehaviour((AIBehavior)aiBehaviour.Value);
			tmp_AIController.Difficulty = GameplayController.GAMEPLAY_CONFIG.aiOptions.GetAiDifficulty(aiDifficulty.Value);
		}

		if(!saveToVariable.IsNone)
		{
			saveToVariable.Value = (bcc);
		}

		if(isMainPlayer.Value)
		{
			// Relies on an FSM variable named "TutorialHelper"; prompts elsewhere read this
			// MainPlayerIndex.
			FsmGameObject fsmGo = Fsm.Variables.GetFsmGameObject("TutorialHelper");

			TutorialHelper tmp_TutorialHelperCmp = fsmGo.Value.GetComponent<TutorialHelper>();
			tmp_TutorialHelperCmp.MainPlayerIndex = pIndex;
		}

		Finish();
		yield break;
	}
}
