/*
 * Prepares menu selections for the tutorial and resets all 8 player setup slots: AI slots fully,
 * and human slots back to Waiting with no character. It then starts loading gameplay.
 */
using HutongGames.PlayMaker;

public class GoToTutorial : InputFrameFSMAction
{
	public override void InputOnEnter()
	{
		Singleton<MenuSelections>.Instance.InitializeTutorial(false);
		for(int i = 0; i < 8; i++)
		{
			PlayerSetup setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);

			if(setup.ControlledBy == CharacterControllerType.AI)
			{
				// reset the AI
				setup.Reset();
			}
			else
			{
				// reset any active human controllers
				setup.LobbyStatus = PlayerLobbyStatus.Waiting;
				setup.CharacterId = null;
			}
		}
		EntryPoint.Instance.LoadGamePlay();
	}
}
