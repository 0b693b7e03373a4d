/*
 * Featured tab of the store, filling one small, five medium, one large and one extra-large button.
 * Show subscribes each button's click to Button_OnClick, runs Refresh, then blurs the showcase and
 * clears any shown character; Hide unsubscribes the same buttons. Refresh prefers items the main
 * player has not unlocked and falls back to random picks, and it always turns the extra-large
 * button into a piñata banner. A click sends heroes to the heroes tab, other items to the items
 * tab, and buttons without an item to the piñatas tab.
 */
using System.Collections.Generic;

public class StoreFeaturedSection : TabView {
	public StoreFeaturedButton buttonS;
	public StoreFeaturedButton[] buttonsM;
	public StoreFeaturedButton buttonL;
	public StoreFeaturedButton buttonXL;
	public StoreFeaturedItemsHolder featuredItems;
	
	private const int COUNT_BUTTONS_M = 5;

	private StoreMenuView _parentView;

	/////////////////////////////////////////////////////////// PRIVATE ///////////////////////////////////////////////////////////
	/// <summary>
	/// Load new random featured items, based on what the player hasn't unlocked, most times
	/// </summary>
	private void Refresh () {
		List<StoreFeaturedItem> itemsAlreadyUnlocked = new List<StoreFeaturedItem>();
		int indexS = 0, indexM = 0, indexL = 0;
		// The S and L slots each take the first locked item in list order; indexS and indexL only
		// record whether one was found.
		foreach( StoreFeaturedItem item in featuredItems.featuredItemsS ) {
			if( Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, item.StoreItem) == false ) {
				SetFeaturedItemOnButton(ref buttonS, item);
				indexS++;
				break;
			}
		}
		foreach( StoreFeaturedItem item in featuredItems.featuredItemsL ) {
			if( Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, item.StoreItem) == false ) {
				SetFeaturedItemOnButton(ref buttonL, item);
				indexL++;
				break;
			}
		}
		
		// Each locked M item fills the next free M slot in list order until five are filled, and
		// any further locked items are skipped. Unlocked items are gathered as fallbacks.
		foreach( StoreFeaturedItem item in featuredItems.featuredItemsM ) {
			if( Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, item.StoreItem) == false ) {
				if( indexM < COUNT_BUTTONS_M ) {
					SetFeaturedItemOnButton(ref buttonsM[indexM], item);
					indexM++;
				}
			} else {
				itemsAlreadyUnlocked.Add(item);
			}
		}

		
		//If unlocked all, set a random one
		if( indexS == 0 ) {
			SetFeaturedItemOnButton(ref buttonS, featuredItems.featuredItemsS[UnityEngine.Random.Range(0,featuredItems.featuredItemsS.Length)]);
		}
		if( indexL == 0 ) {
			SetFeaturedItemOnButton(ref buttonL, featuredItems.featuredItemsL[UnityEngine.Random.Range(0,featuredItems.featuredItemsL.Length)]);
		}
		//M items already have 5 slots allocated, some of them will appear unlocked
		if( indexM < COUNT_BUTTONS_M ) {
			// The remaining M slots take distinct random unlocked items, each removed from the
			// pool once used. For example, if two locked M items fill slots 0 and 1, slots 2 to 4
			// draw three different unlocked items.
			for( int i = indexM; i < COUNT_BUTTONS_M; i++ ) {
				StoreFeaturedItem rand = itemsAlreadyUnlocked[UnityEngine.Random.Range(0,itemsAlreadyUnlocked.Count)];
				itemsAlreadyUnlocked.Remove(rand);
				SetFeaturedItemOnButton(ref buttonsM[i], rand);
			}
		}

		//XL is always the pinatas
		if( Singleton<StoreManager>.Instance.AllHeroesUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress) ) {
			buttonXL.pinataType = Pinata.PinataType2.Visuals;
			buttonXL.labelItemName.text = Localization.Get(featuredItems.pinataVisuals.localizedTitleKey);
			buttonXL.labelItemDescription.text = Localization.Get(featuredItems.pinataVisuals.localizedDescriptionKey);
			buttonXL.buttonTexture.mainTexture = featuredItems.pinataVisuals.texturePinataBanner;
		} else {
			buttonXL.pinataType = Pinata.PinataType2.Effects;
			buttonXL.labelItemName.text = Localization.Get(featuredItems.pinataHeroes.localizedTitleKey);
			buttonXL.labelItemDescription.text = Localization.Get(featuredItems.pinataHeroes.localizedDescriptionKey);
			buttonXL.buttonTexture.mainTexture = featuredItems.pinataHeroes.texturePinataBanner;
		}

		BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(BaseMenuView.mainPlayerIndex, buttonL, true);

	}
	/// <summary>
	/// Copies the resolved store item, banner texture and localized name onto the button. The
	/// description label is left unchanged, and the item is null for id 0.
	/// </summary>
	void SetFeaturedItemOnButton ( ref StoreFeaturedButton button, StoreFeaturedItem featuredItem ) {
		button.StoreItem = featuredItem.StoreItem;
		button.buttonTexture.mainTexture = featuredItem.storeTexture;
		button.labelItemName.text = Localization.Get(featuredItem.textLocalizationKey);
	}

	void Button_OnClick ( UISelectableWidget button, int playerSelectArgs ) {
		// Any button without a StoreItem, including the extra-large piñata banner, opens the
		// piñatas tab with its pinataType. The int argument is not used.
		StoreFeaturedButton fButton = (StoreFeaturedButton)button;
		if( fButton ) {
			if( fButton.StoreItem != null ) {
				if( fButton.StoreItem is HeroInfo ) {
					_parentView.ShowHeroesTab(fButton.StoreItem);
					
				} else {
					_parentView.ShowItemsTab(fButton.StoreItem);
				}
			} else {
				_parentView.ShowPinatasTab(fButton.pinataType);
			}
		}
	}
	
	
	/////////////////////////////////////////////////////////// PUBLIC ///////////////////////////////////////////////////////////
	public override void Show () {
		// Must be set before any click arrives, because Button_OnClick calls into _parentView.
		_parentView = parentMenuView as StoreMenuView;
		_parentView.UpdateInputTip(Localization.Get("SELECT"));
		gameObject.SetActive(true);
		base.Show();
		// Handlers added here are removed in Hide, so each Show needs a matching Hide to avoid
		// adding the handler twice.
		foreach( StoreFeaturedButton b in buttonsM ) {
			b.OnButtonClick += Button_OnClick;
		}
		buttonS.OnButtonClick += Button_OnClick;
		buttonL.OnButtonClick += Button_OnClick;
		buttonXL.OnButtonClick += Button_OnClick;

		BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(BaseMenuView.mainPlayerIndex, buttonL, true);

		Refresh();

		// Shows the showcase blurred, which leaves the camera target in place, and removes any
		// character or piñata.
		BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowShowcase(true);
		BaseMenuController<MainMenuController>.Instance.characterShowcase.HideCurrentCharacter();
	}
	
	public override void Hide ( System.Action onHideDelayed ) {
		foreach( StoreFeaturedButton b in buttonsM ) {
			b.OnButtonClick -= Button_OnClick;
		}
		buttonS.OnButtonClick -= Button_OnClick;
		buttonL.OnButtonClick -= Button_OnClick;
		buttonXL.OnButtonClick -= Button_OnClick;

		base.Hide(onHideDelayed);
		gameObject.SetActive(false);
	}
}
