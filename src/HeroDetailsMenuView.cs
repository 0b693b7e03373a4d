/*
 * Acts as the tabbed hero details page. It holds the character ID that its tab sections read
 * through parentMenuView. Showing the page fresh, and not from history, localizes the hero name
 * and loads the hero into the shared character showcase. Every show refocuses the camera and
 * passes the character to the mastery rewards view. The main player's left and right switch
 * buttons move between tabs.
 */
using UnityEngine;

public class HeroDetailsMenuView : TabbedMenuView
{
	public  UILabel 					labelHeroName;
	public  HeroMasteryRewardsMenuView  heroMasteryRewardsMenuView;

	private CharacterID _currentCharacterID;

	public string PlayerId {get; set;}
	/// <summary>
	/// Set by the gallery before the page opens. Every tab section reads it in its own Show.
	/// </summary>
	public CharacterID CurrentCharacterID
	{
		get
		{
			return _currentCharacterID;
		}
		set
		{
			_currentCharacterID = value;
		}
	}

	public override void Show(bool fromHistory)
	{
		base.Show(fromHistory);

		// When returning from history, the name label and the showcase keep the hero they already
		// had, so they are not rebuilt.
		if (!fromHistory)
		{
			HeroInfo heroInfo = HeroInfo.GetHeroInfoByID(CurrentCharacterID);

			if (heroInfo != null)
			{
				labelHeroName.text = Localization.Get(heroInfo.displayName);
			}

			// This runs even when heroInfo is null. Only the name label is guarded.
			BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowCharacter(heroInfo);
		}

		BaseMenuController<MainMenuController>.Instance.characterShowcase.FocusOnTarget(BaseMenuController<MainMenuController>.Instance.characterShowcase.focusPointCharacter);
		// Runs on every show, so the mastery tab always matches the current character, including
		// after a return from history.
		heroMasteryRewardsMenuView.CurrentCharacter = CurrentCharacterID;
	}

	public override void Hide(bool isInHistory)
	{
		base.Hide(isInHistory);

		// The showcase is hidden only when the page leaves for good. It stays while the page waits
		// in history under a child page.
		if (!isInHistory)
		{
			if(BaseMenuController<MainMenuController>.Instance != null)
				BaseMenuController<MainMenuController>.Instance.characterShowcase.HideShowcase();
		}
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		// Tab switching is limited to the main player. Other players' presses, and any other
		// button, go to the base handler.
		if (playerIndex == mainPlayerIndex)
		{
			switch (btn)
			{
				case MenuInputButton.SwitchLeft:
				PreviousTab();
				break;

				case MenuInputButton.SwitchRight:
				NextTab();
				break;
				
				default:
				base.HandleButtonPress(playerIndex, btn);
				break;
			}
		}
		else
		{
			base.HandleButtonPress(playerIndex, btn);
		}
	}

}
