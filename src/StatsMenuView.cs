using UnityEngine;

/// <summary>
/// The local player's profile: tabs for character stats, mastery titles, replays, match history and
/// codes, with the profile header and character showcase shown meanwhile. The sections set up the
/// Select, X and Y input hints; SwitchLeft and SwitchRight change tabs, and Y and X run the open
/// section's action while its hint is showing, all for the main player only.
/// </summary>
public class StatsMenuView : TabbedMenuView
{
	public UIInputMappingEntry uiInputSelect;
	public UIInputMappingEntry uiInputX;
	public UIInputMappingEntry uiInputY;

	public override void Show(bool fromHistory)
	{
		base.Show(fromHistory);

		Singleton<UIPlayerProfile>.Instance.SetVisible(true);
		BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowShowcase(true);
	}

	public override void Hide(bool isInHistory)
	{
		if (Singleton<UIPlayerProfile>.Instance)
		{
			Singleton<UIPlayerProfile>.Instance.SetVisible(false);
		}

		if (BaseMenuController<MainMenuController>.Instance)
		{
			BaseMenuController<MainMenuController>.Instance.characterShowcase.HideShowcase();
		}

		base.Hide(isInHistory);
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		if (playerIndex != mainPlayerIndex)
		{
			base.HandleButtonPress(playerIndex, btn);
			return;
		}

		int openTab = GetOpenTabIndex();
		TabView openSection = openTab > -1 ? tabs[openTab] : null;

		switch (btn)
		{
			case MenuInputButton.SwitchLeft:
				PreviousTab();
				break;
			case MenuInputButton.SwitchRight:
				NextTab();
				break;
			case MenuInputButton.Toggle:
				if (uiInputY.gameObject.activeInHierarchy)
				{
					if (openSection is ReplaysMenuView)
					{
						((ReplaysMenuView)openSection).StartDeletingOldReplays();
					}
					else if (openSection is MatchHistorySection)
					{
						((MatchHistorySection)openSection).LoadNextRequestType();
					}
				}
				break;
			case MenuInputButton.Toggle2:
				if (uiInputX.gameObject.activeInHierarchy && openSection is MatchHistorySection)
				{
					((MatchHistorySection)openSection).LoadReplays();
				}
				break;
			default:
				base.HandleButtonPress(playerIndex, btn);
				break;
		}
	}
}
