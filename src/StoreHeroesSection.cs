/*
 * Heroes tab of the store. It builds a grid with one button per hero that is neither unlocked by
 * default nor a placeholder, shows unlock progress, and on selection fills the overlay and puts
 * the hero on the pedestal. Show calls PopulateItemsList, which rebuilds the grid, picks the
 * initial button and defers both selection and grid repositioning by a frame. A hero set through
 * StoreItemToHighlight becomes the initial selection and is cleared once used.
 */
using System.Collections;
using System.Collections.Generic;

public class StoreHeroesSection : TabView {
	public UIGrid gridItems;
	public HeroDetailsButton prefabStoreItem;
	public ProgressBarHorseshoeAnimated progressUnlocks;
	public UILabel labelTitle;
	public ShowcaseOverlay showcaseOverlay;

	StoreMenuView _parentView;
	StoreItem storeItemToHighlight;
	UIScrollView _scrollView;
	
	
	/////////////////////////////////////////////////////////// PUBLIC ///////////////////////////////////////////////////////////
	public StoreItem StoreItemToHighlight {
		set {
			storeItemToHighlight = value;
		}
	}
	/// <summary>
	/// Waits one frame so the rebuilt grid exists before selection moves to the button.
	/// </summary>
	IEnumerator SelectDelayedCR ( HeroDetailsButton buttonToSelect ) {
		yield return null;
		BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(BaseMenuView.mainPlayerIndex, buttonToSelect, true);
	}
	
	/////////////////////////////////////////////////////////// PRIVATE ///////////////////////////////////////////////////////////
	List<HeroDetailsButton> allItems = new List<HeroDetailsButton>();
	public void PopulateItemsList () {
		// Clears the old buttons, passing the same two handlers that the new buttons subscribe
		// below.
		UIGridListsWithPrefabsHelper.ClearGridList(gridItems, ref allItems, NewItem_OnButtonClick, NewItem_OnSelectionChanged);
		HeroDetailsButton itemToSelect = null;
		int unlockedHeroes = 0, allItemsCount = 0;
		labelTitle.text = Localization.Get("HEROES");
		foreach ( HeroInfo character in EntryPoint.GLOBAL_CONFIG.store.characters ) {
			if(character.unlockedByDefault == false && character.placeholder == false){
				HeroDetailsButton newButton = UIGridListsWithPrefabsHelper.CreateListItem(gridItems, prefabStoreItem, ref allItems);
	
				if( newButton ) {
					newButton.OnButtonClick += NewItem_OnButtonClick;
					newButton.OnSelectionChanged += NewItem_OnSelectionChanged;
					newButton.characterID = character.characterID;
					newButton.showCharacterNameWhenSelected = false;
					newButton.InitCharacter();
					// The first button is the default selection. A match with storeItemToHighlight
					// overrides it, and the field is cleared so it applies only once.
					if( itemToSelect == null ) {
						itemToSelect = newButton;
					}

					if( storeItemToHighlight != null && character == (HeroInfo)storeItemToHighlight ) {
						itemToSelect = newButton;
						storeItemToHighlight = null;
					}

					allItemsCount++;
					if( Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, character) ) {
						unlockedHeroes++;
					}
				}
			}
		}
		// Example: with 3 of 12 listed heroes unlocked, this shows 3 with fill 0.25 and a total of
		// 12.
		progressUnlocks.Show(unlockedHeroes, (float)unlockedHeroes / (float)allItemsCount, displayTotal : allItemsCount);

		gridItems.Reposition();
		
		if( itemToSelect ) {
			StartCoroutine( SelectDelayedCR(itemToSelect) );
		}

		// Repositions again a frame later, then resets the scroll view the frame after that.
		StartCoroutine( RepositionGrid() );
	}

	void NewItem_OnSelectionChanged ( UISelectableWidget button, OnPlayerSelectArgs playerSelectArgs ) {
		// Only selections react; deselections are ignored.
		if( playerSelectArgs.selected ) {
			HeroInfo character = ((HeroDetailsButton)button).Character;

			bool unlocked = Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, character);

			if( unlocked ) {
				showcaseOverlay.Show(Localization.Get(character.displayName), string.Empty, StoreManager.RarityColor[character.itemRarity]);
				_parentView.UpdateInputTip(string.Empty);
			} else {
				string unlockingHeroName = string.Empty;
				int unlockForHeroAtMasteryLevel = 0;
				// Finds the hero whose mastery variant V1, V2 or V3 is this hero, mapping to
				// mastery level 3, 4 or 5, and the first match in store order wins. For example, a
				// match on masteryCharacterVariantUnlockV2 names that hero with level 4.
				foreach( HeroInfo h in StoreManager.STORE.characters ) {
					if( h.masteryCharacterVariantUnlockV1 == character.characterID ) {
						unlockingHeroName = Localization.Get(h.displayName);
						unlockForHeroAtMasteryLevel = 3;
						break;
					}
					if( h.masteryCharacterVariantUnlockV2 == character.characterID ) {
						unlockingHeroName = Localization.Get(h.displayName);
						unlockForHeroAtMasteryLevel = 4;
						break;
					}
					if( h.masteryCharacterVariantUnlockV3 == character.characterID ) {
						unlockingHeroName = Localization.Get(h.displayName);
						unlockForHeroAtMasteryLevel = 5;
						break;
					}
				}
				// A locked hero with no mastery source shows only its name and rarity.
				if( unlockForHeroAtMasteryLevel > 0 ) {
					showcaseOverlay.Show(Localization.Get(character.displayName), string.Format(Localization.Get("UNLOCK_AT_X_MASTERY_Y"), unlockingHeroName, unlockForHeroAtMasteryLevel), StoreManager.RarityColor[character.itemRarity]);
				} else {
					showcaseOverlay.Show(Localization.Get(character.displayName), string.Empty, StoreManager.RarityColor[character.itemRarity]);
				}
				_parentView.UpdateInputTip(string.Empty);
			}

			// Shows the hero whether locked or not. Since no skin is passed, ShowCharacter uses
			// the equipped color or the first color variation.
			BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowCharacter(character);
		}
	}

	public override void Show () {
		_parentView = parentMenuView as StoreMenuView;
		_parentView.UpdateInputTip(string.Empty);
		gameObject.SetActive(true);
		base.Show();
		PopulateItemsList();
		
		// Re-centres the showcase camera on the character focus point.
		BaseMenuController<MainMenuController>.Instance.characterShowcase.FocusOnTarget(BaseMenuController<MainMenuController>.Instance.characterShowcase.focusPointCharacter);
	}

	void NewItem_OnButtonClick ( UISelectableWidget button, int arg2 ) {
		

	}
	
	public override void Hide ( System.Action onHideDelayed ) {

		base.Hide(onHideDelayed);
		gameObject.SetActive(false);

		// The overlay is hidden separately because selection handling activates it.
		showcaseOverlay.gameObject.SetActive(false);
	}

	public override void Refresh ()
	{
		// Re-runs InitCharacter on each existing button without rebuilding the grid or updating
		// the progress bar.
		for ( int i = 0, count = allItems.Count; i < count; i++ ) {
			allItems[i].InitCharacter();
		}
	}

	protected IEnumerator RepositionGrid () {
		yield return null;
		gridItems.Reposition();
		yield return null;
		if( _scrollView ) {
			_scrollView.ResetPosition();
		}
	}

	void Awake () {
		// The scroll view is found once among the grid's parents; if there is none, RepositionGrid
		// skips the reset.
		_scrollView = NGUITools.FindInParents<UIScrollView>(gridItems.gameObject);
	}
}
