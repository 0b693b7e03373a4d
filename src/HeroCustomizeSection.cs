/*
 * Builds the customize tab of the hero details page: it counts unlocked skins, taunts and win
 * poses for the hero chosen in the parent view, writes the counts into labels, and shows the
 * equipped items. It also enables or disables the taunt and win pose buttons. The three static
 * counters share one loop shape and are also public for use elsewhere. Show must run before any
 * Customize method, because those methods reuse the parent view and the counts that Show stored,
 * then hand the character and item type to the equip view before opening it.
 */
using UnityEngine;

public class HeroCustomizeSection : TabView
{
	public HeroCustomizeEquipMenuView heroCustomizeEquipMenuView;

	public  UILabel   labelAvailableOptionsSkin;
	public  UILabel   labelAvailableOptionsTaunt;
	public  UILabel   labelAvailableOptionsWinPose;

	public  UITexture   textureEquippedSkin;

	public  UILabel   labelEquippedTaunt;
	public  UILabel   labelEquippedWinPose;

	public  UISelectableWidget buttonCustomizeSkin;
	public  UISelectableWidget buttonCustomizeTaunt;
	public  UISelectableWidget buttonCustomizeWinPose;

	private HeroDetailsMenuView _parentView;

	private int unlockedSkins;
	private int totalSkins;
	private int unlockedTaunts;
	private int totalTaunts;
	private int unlockedWinPoses;
	private int totalWinPoses;

	/// <summary>
	/// Returns the number of color variations and sets totalUnlocked to how many of them are
	/// unlocked for the main player. For example, four variations with two unlocked return 4 and
	/// leave totalUnlocked at 2. The ref value is reset to zero first, so a stale value from the
	/// caller is never added to.
	/// </summary>
	public static int SkinsPerCharacter(CharacterID characterID, ref int totalUnlocked)
	{
		int total = 0;
		totalUnlocked = 0;
		HeroInfo heroInfo = HeroInfo.GetHeroInfoByID(characterID);

		for(int m = 0; m < heroInfo.colorVariations.Length; m++)
		{
			total++;

			if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, heroInfo.colorVariations[m]))
			{
				totalUnlocked++;
			}
		}

		return total;
	}

	/// <summary>
	/// Same counting as SkinsPerCharacter, applied to the hero's win poses.
	/// </summary>
	public static int WinPosesPerCharacter(CharacterID characterID, ref int totalUnlocked)
	{
		int total = 0;
		totalUnlocked = 0;
		HeroInfo heroInfo = HeroInfo.GetHeroInfoByID(characterID);
		for(int m = 0; m < heroInfo.winPoses.Length; m++)
		{			
			total++;

			if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, heroInfo.winPoses[m]))
			{
				totalUnlocked++;
			}
		}
		return total;
	}

	/// <summary>
	/// Same counting as SkinsPerCharacter, applied to the hero's taunts.
	/// </summary>
	public static int TauntsPerCharacter(CharacterID characterID, ref int totalUnlocked)
	{
		int total = 0;
		totalUnlocked = 0;
		HeroInfo heroInfo = HeroInfo.GetHeroInfoByID(characterID);
		for(int m = 0; m < heroInfo.taunts.Length; m++)
		{			
			total++;

			if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, heroInfo.taunts[m]))
			{
				totalUnlocked++;
			}
		}
		return total;
	}

	public override void Show()
	{
		base.Show();

		// The parent view is cached here because the Customize handlers read its
		// CurrentCharacterID later.
		_parentView = parentMenuView as HeroDetailsMenuView;

		// Each call stores the total in a field and fills the matching unlocked field through ref,
		// so the Customize handlers can reuse both numbers without counting again.
		totalSkins 		 = HeroCustomizeSection.SkinsPerCharacter(_parentView.CurrentCharacterID, ref unlockedSkins);
		totalTaunts 	 = HeroCustomizeSection.TauntsPerCharacter(_parentView.CurrentCharacterID, ref unlockedTaunts);
		totalWinPoses 	 = HeroCustomizeSection.WinPosesPerCharacter(_parentView.CurrentCharacterID, ref unlockedWinPoses);

		// The unlocked/total pair, such as "2/4", is inserted into the localized
		// X_AVAILABLE_OPTIONS format.
		labelAvailableOptionsSkin.text     = string.Format(Localization.Get("X_AVAILABLE_OPTIONS"), (unlockedSkins.ToString() + "/" + totalSkins.ToString()));
		labelAvailableOptionsTaunt.text    = string.Format(Localization.Get("X_AVAILABLE_OPTIONS"), (unlockedTaunts.ToString() + "/" + totalTaunts.ToString()));
		labelAvailableOptionsWinPose.text  = string.Format(Localization.Get("X_AVAILABLE_OPTIONS"), (unlockedWinPoses.ToString() + "/" + totalWinPoses.ToString()));


		// With no unlocked taunts, the equipped label is hidden and the button disabled, so the
		// equip page cannot be opened for an empty list. Skins get no such check.
		if (unlockedTaunts == 0)
		{
			labelEquippedTaunt.gameObject.SetActive(false);
			buttonCustomizeTaunt.SetEnabled(false, false, false);
		}
		else
		{
			labelEquippedTaunt.gameObject.SetActive(true);
			buttonCustomizeTaunt.SetEnabled(true, false, false);		
		}

		if (unlockedWinPoses == 0)
		{
			labelEquippedWinPose.gameObject.SetActive(false);
			buttonCustomizeWinPose.SetEnabled(false, false, false);
		}
		else
		{
			labelEquippedWinPose.gameObject.SetActive(true);
			buttonCustomizeWinPose.SetEnabled(true, false, false);
		}

		// The equipped skin is looked up by the character ID's enum name, and its store icon
		// becomes the preview texture.
		CharacterColorInfo color = Singleton<StoreManager>.Instance.GetEquippedColor(Singleton<MenuSelections>.Instance.MainPlayerProgress, _parentView.CurrentCharacterID.ToString());
		textureEquippedSkin.mainTexture = color.storeIcon;

		StoreTaunt taunt = Singleton<StoreManager>.Instance.GetEquippedTaunt(Singleton<MenuSelections>.Instance.MainPlayerProgress, _parentView.CurrentCharacterID.ToString());

		// The label is only written when a taunt is equipped. Otherwise it keeps whatever text it
		// had before.
		if (taunt != null)
		{
			labelEquippedTaunt.text = Localization.Get(taunt.displayName);
		}

		StoreWinPose winPose = Singleton<StoreManager>.Instance.GetEquippedWinPose(Singleton<MenuSelections>.Instance.MainPlayerProgress, _parentView.CurrentCharacterID.ToString());

		if (winPose != null)
		{
			labelEquippedWinPose.text = Localization.Get(winPose.displayName);
		}
	
		BaseMenuController<MainMenuController>.Instance.characterShowcase.FocusOnTarget(BaseMenuController<MainMenuController>.Instance.characterShowcase.focusPointCharacter);
	}

	public override void Hide(System.Action onHideDelayed)
	{
		base.Hide(onHideDelayed);
	}

	public void CustomizeSkin()
	{
		// The character and item type are set before OpenPage, so the equip view already knows
		// what to list when it opens.
		heroCustomizeEquipMenuView.CurrentCharacter		= _parentView.CurrentCharacterID;
		heroCustomizeEquipMenuView.EquipItemsType		= HeroCustomizeEquipMenuView.EquipType.CharacterColors;

		BaseMenuController<MainMenuController>.Instance.OpenPage(heroCustomizeEquipMenuView);
		// The fraction is unlocked over total from the last Show. For example, 2 of 4 skins gives
		// 0.5.
		heroCustomizeEquipMenuView.progressUnlocks.Show(unlockedSkins, ( (float)unlockedSkins / (float) totalSkins),  0.2f, totalSkins);
	}

	public void CustomizeTaunt()
	{
		heroCustomizeEquipMenuView.CurrentCharacter		= _parentView.CurrentCharacterID;
		heroCustomizeEquipMenuView.EquipItemsType		= HeroCustomizeEquipMenuView.EquipType.Taunts;

		BaseMenuController<MainMenuController>.Instance.OpenPage(heroCustomizeEquipMenuView);
		heroCustomizeEquipMenuView.progressUnlocks.Show(unlockedTaunts, ( (float)unlockedTaunts / (float) totalTaunts), 0.2f, totalTaunts);
	}

	public void CustomizeWinPose()
	{
		heroCustomizeEquipMenuView.CurrentCharacter		= _parentView.CurrentCharacterID;
		heroCustomizeEquipMenuView.EquipItemsType		= HeroCustomizeEquipMenuView.EquipType.WinPoses;

		BaseMenuController<MainMenuController>.Instance.OpenPage(heroCustomizeEquipMenuView);
		heroCustomizeEquipMenuView.progressUnlocks.Show(unlockedWinPoses, ( (float)unlockedWinPoses / (float) totalWinPoses), 0.2f, totalWinPoses);
	}
}
