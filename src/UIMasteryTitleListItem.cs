using UnityEngine;

/// <summary>
/// One mastery title in the titles list: the title and its character, locked until the character's
/// mastery is high enough; the equip button equips it (locally and on the server).
/// </summary>
public class UIMasteryTitleListItem : MonoBehaviour
{
	public UISelectableWidget buttonEquip;
	public UILabel labelTitle;
	public UILabel labelCharacterName;
	public GameObject locked;
	public GameObject equipped;
	public GameObject newMark;

	public MasteryTitleBase CurrentMasteryTitle { get; private set; }

	private void Awake()
	{
		buttonEquip.OnButtonClick += ButtonEquip_OnButtonClick;
	}

	private void OnDestroy()
	{
		buttonEquip.OnButtonClick -= ButtonEquip_OnButtonClick;
	}

	public void Refresh(MasteryTitleBase masteryTitle)
	{
		CurrentMasteryTitle = masteryTitle;
		PlayerProgressInfo progress = Singleton<MenuSelections>.Instance.MainPlayerProgress;

		bool unlocked = masteryTitle.IsCompleted(progress);
		bool isEquipped = unlocked && progress.equippedMasteryTitle == masteryTitle.Character.CharacterId;

		labelTitle.text = Localization.Get(masteryTitle.DisplayName);
		if (labelCharacterName)
		{
			labelCharacterName.text = Localization.Get(masteryTitle.Character.displayName);
		}
		if (locked) locked.SetActive(!unlocked);
		if (equipped) equipped.SetActive(isEquipped);
		if (newMark) newMark.SetActive(unlocked && !masteryTitle.Visualized);
		buttonEquip.SetEnabled(unlocked && !isEquipped);
	}

	void ButtonEquip_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		if (CurrentMasteryTitle == null)
		{
			return;
		}

		if (Singleton<StoreManager>.Instance.SetEquippedMasteryTitleLocal(CurrentMasteryTitle))
		{
			CurrentMasteryTitle.Visualized = true;
			Singleton<OnlineHelper>.Instance.EquipStoreItem(null, CurrentMasteryTitle.Character.CharacterId);
		}
	}
}
