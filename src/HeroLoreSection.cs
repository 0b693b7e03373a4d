/*
 * Fills the lore tab of the hero details page for the character held by the parent view. It sets
 * the localized title, joins the localized paragraphs into one description, toggles three logo
 * objects by character ID, and turns the showcase camera to the side focus point.
 */
using UnityEngine;

public class HeroLoreSection : TabView
{
	public UILabel			labelTitle;
	public UILabel			labelDescription;

	public UnityEngine.GameObject	logoGuacamelee;
	public UnityEngine.GameObject	logoHyperLightDrifter;
	public UnityEngine.GameObject	logoYooka;
	
	private HeroDetailsMenuView _parentView;

	public override void Show()
	{
		base.Show();

		_parentView = parentMenuView as HeroDetailsMenuView;

		HeroInfo heroInfo = HeroInfo.GetHeroInfoByID(_parentView.CurrentCharacterID);

		// When both debug flags are set, all three logos are hidden. Otherwise each one appears
		// only for its matching character ID.
		if (GameplayController.DEBUG.useLanguageChinese && GameplayController.DEBUG.hideOnlineFeatures)
		{
			// no promo logo for CHINA
			logoGuacamelee.SetActive(false);
			logoHyperLightDrifter.SetActive(false);
			logoYooka.SetActive(false);
		}
		else
		{
			logoGuacamelee.SetActive(_parentView.CurrentCharacterID == CharacterID.wrestler);
			logoHyperLightDrifter.SetActive(_parentView.CurrentCharacterID == CharacterID.drifter);
			logoYooka.SetActive(_parentView.CurrentCharacterID == CharacterID.cameo);
		}
		
		labelTitle.text = Localization.Get(heroInfo.lore.loreTitleKey);

		string description = string.Empty;

		// Every paragraph but the last gets a blank line after it, and the last one is added
		// alone. For example, three keys give p0, blank line, p1, blank line, p2, with no trailing
		// break.
		for (int i = 0; i < heroInfo.lore.loreParagraphsKeys.Length - 1; i++)
		{
			description += Localization.Get(heroInfo.lore.loreParagraphsKeys[i]) + "\n\n";
		}

		description += Localization.Get(heroInfo.lore.loreParagraphsKeys[heroInfo.lore.loreParagraphsKeys.Length - 1]);
		labelDescription.text = description;

		BaseMenuController<MainMenuController>.Instance.characterShowcase.FocusOnTarget(BaseMenuController<MainMenuController>.Instance.characterShowcase.focusPointCharacterSide);
	}

	public override void Hide(System.Action onHideDelayed)
	{
		base.Hide(onHideDelayed);
	}
}
