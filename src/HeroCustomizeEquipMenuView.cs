
/*
 * Screen listing one hero's skins, taunts or win poses so the player can equip unlocked ones. The
 * caller sets EquipItemsType and CurrentCharacter, and Show then rebuilds the grid from that
 * hero's info. It selects the first item and points the showcase at the character. Clicking an
 * unlocked item equips it and redraws every button so the equipped state updates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroCustomizeEquipMenuView : MainMenuBaseView 
{

	public enum EquipType
	{
		CharacterColors,
		Taunts,
		WinPoses
	}

	/// <summary>
	/// Both properties are read by PopulateWithItems during Show to choose the hero and the item
	/// list.
	/// </summary>
	public EquipType EquipItemsType { get; set; }
	public CharacterID CurrentCharacter { get; set; }

	public UIGrid gridItems;
	public StoreItemButton prefabStoreItem;
	public ProgressBarHorseshoeAnimated progressUnlocks;
	public UILabel labelTitle;

    public UILabel labelCharacterName;

	private UIScrollView _scrollView;

	/// <summary>
	/// Buttons currently in the grid; they are cleared and refilled on each populate.
	/// </summary>
	private List<StoreItemButton> allItems = new List<StoreItemButton>();

	protected override void Initialize ()
	{
		base.Initialize ();
	}

	private void PopulateWithItems()
	{
		// Existing buttons are cleared first, with the click handler passed along, so each Show
		// starts from an empty grid.
		UIGridListsWithPrefabsHelper.ClearGridList<StoreItemButton>(this.gridItems, ref this.allItems, this.NewItem_OnButtonClick);

		HeroInfo heroInfo = HeroInfo.GetHeroInfoByID(this.CurrentCharacter);

		this.labelCharacterName.text = Localization.Get(heroInfo.displayName,true);

		StoreItemButton firstButton = null;
        switch(this.EquipItemsType)
		{
		case EquipType.CharacterColors:
			this.labelTitle.text = Localization.Get("SKINS", true);
			foreach(CharacterColorInfo colorInfo in heroInfo.colorVariations)
			{
				StoreItemButton button = UIGridListsWithPrefabsHelper.CreateListItem<StoreItemButton>(this.gridItems, this.prefabStoreItem, ref this.allItems);
				button.Show(colorInfo, this.CurrentCharacter);
                // Each button gets the click handler so unlocked items equip on click.
                button.OnButtonClick += this.NewItem_OnButtonClick;
			
				if(firstButton == null)
				{
					firstButton = button;
				}
			}
			break;
		case EquipType.Taunts:
			this.labelTitle.text = Localization.Get("TAUNTS", true);
			foreach(StoreTaunt tauntInfo in heroInfo.taunts)
			{
				StoreItemButton button = UIGridListsWithPrefabsHelper.CreateListItem<StoreItemButton>(this.gridItems, this.prefabStoreItem, ref this.allItems);
				button.Show(tauntInfo, this.CurrentCharacter);
                button.OnButtonClick += this.NewItem_OnButtonClick;

                if (firstButton == null)
				{
					firstButton = button;
				}
			}
			break;
		// Any type other than skins and taunts, meaning WinPoses, lands here.
		default:
			this.labelTitle.text = Localization.Get("WIN_POSE", true);
			foreach(StoreWinPose winPoseInfo in heroInfo.winPoses)
			{
				StoreItemButton button = UIGridListsWithPrefabsHelper.CreateListItem<StoreItemButton>(this.gridItems, this.prefabStoreItem, ref this.allItems);
				button.Show(winPoseInfo, this.CurrentCharacter);
                button.OnButtonClick += this.NewItem_OnButtonClick;

                if (firstButton == null)
				{
					firstButton = button;
				}
			}
			break;
		}

		this.gridItems.Reposition();

		// A hero with no items of this type leaves the selection unchanged.
		if(firstButton != null)
		{
			BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(mainPlayerIndex, firstButton);
		}

		// The coroutine repositions the grid once more a frame later.
		StartCoroutine(RepositionGrid());
	}

	private void RefreshItems()
	{
		foreach(var btn in this.allItems)
		{
			btn.Show(btn.CurrentStoreItem, this.CurrentCharacter);
		}
	}

	public override void Show (bool fromHistory)
	{
		this.gameObject.SetActive(true);
		base.Show (fromHistory);
		PopulateWithItems();

		BaseMenuController<MainMenuController>.Instance.characterShowcase.FocusOnTarget(BaseMenuController<MainMenuController>.Instance.characterShowcase.focusPointCharacter);
	}

    void NewItem_OnButtonClick (UISelectableWidget button, int arg2)
    {
        // Clicks on locked items do nothing; the unlock check uses the main player's progress.
        if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, ((StoreItemButton)button).CurrentStoreItem))
        {
            ((StoreItemButton)button).EquipItem(this.CurrentCharacter, delegate()
            {
                RefreshItems();
            });

            // Buttons refresh right away and again when EquipItem's callback fires.
            RefreshItems();
        }
    }

	public override void Hide (bool isInHistory)
	{
		base.Hide(isInHistory);
		this.gameObject.SetActive(false);
	}

	public override bool IsVisible ()
	{
		return this.gameObject.activeSelf;
	}

	void Awake()
	{
		// Found once by searching the grid's parents; it stays null if the grid has no scroll view
		// above it.
		_scrollView = NGUITools.FindInParents<UIScrollView>(this.gridItems.gameObject);
	}

	/// <summary>
	/// Waits one frame before repositioning and another before resetting the scroll view, so the
	/// reset uses the settled layout.
	/// </summary>
	protected IEnumerator RepositionGrid()
	{
		yield return null;
		this.gridItems.Reposition();
		yield return null;

		if(_scrollView)
		{
			_scrollView.ResetPosition();
		}
	}
}
