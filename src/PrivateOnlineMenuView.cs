/*
 * Private online menu page that activates its GameObject before the base show, reports visibility
 * from that flag, and can open character select with four players set.
 */
using UnityEngine;

public class PrivateOnlineMenuView : MainMenuBaseView
{
	public LobbyMenuView lobbyMenuView;

	public UIWaitingOnlineConnection waitingForConnection;
		
	public override void Show(bool fromHistory)
	{
		gameObject.SetActive(true);
		base.Show(fromHistory);
	}

	public override bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	public void ButtonHost_OnButtonClick()
	{
	}

	public void ButtonJoin_OnButtonClick()
	{
	}

	void GoToCharacterSelect()
	{
		Singleton<MenuSelections>.Instance.playerCount = 4;
		MainMenuController.Instance.OpenPage(MainMenuController.Instance.characterSelectMenuView);
	}
}
