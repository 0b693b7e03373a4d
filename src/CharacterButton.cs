/*
 * A character-select button that shows one hero's name and store icon, marks the hero as locked or
 * unavailable from the store unlock data, and draws markers for the up to four players who have it
 * selected. Awake records the border's alpha and, if autoInitCharacter is set, runs InitCharacter,
 * which looks up the hero, stores it through SetCharacter and Refresh, and enables or disables the
 * button. UpdateSelections reads the four per-player flags in _selections, colours the marker
 * slots by the order in which selecting players appear, and then calls SetSelectionsEnabled. That
 * method shows either the normal or the ready marker in each slot, depending on the owning
 * player's lobby status.
 */
using UnityEngine;


public class CharacterButton : UISelectableWidget
{
	/// <summary>
	/// Ready-state markers, parallel to playerSelections. They are indexed with playerSelections'
	/// length, so this array needs at least as many entries.
	/// </summary>
	public UIWidget[] readySelections;
	/// <summary>
	/// Either empty or holding at least four entries, one per player index 0 to 3. UpdateSelections
	/// indexes 0 to 3 whenever it is non-empty.
	/// </summary>
	public UIWidget[] playerNumberSelections;
	public CharacterID characterID;
	public UIWidget	border;
	public UILabel labelName;
	public UITexture textureCharacter;
	/// <summary>
	/// Tint applied to textureCharacter while the hero is locked. Unlocked heroes are reset to
	/// white.
	/// </summary>
	public Color colorLocked;
	public GameObject iconLocked;
	[Range(0f, 1f)]
	public float borderAlphaWhenSelected = 1f; 
	public bool autoInitCharacter = true; 

	/// <summary>
	/// When true, a locked hero is still shown tinted with the lock icon, but the button is not
	/// disabled.
	/// </summary>
	public bool canBeSelectedIfLocked = false;

	/// <summary>
	/// True if any of the four player flags is set.
	/// </summary>
	public bool IsSelected
	{
		get 
		{
			for(int i=0; i<4; ++i)
			{
				if(_selections[i])
					return true;
			}
			return false;
		}
	}

	private HeroInfo _heroInfo;
	public HeroInfo Character
	{
		get{ return _heroInfo; }
	}

	/// <summary>
	/// The alpha is read before base.Awake runs. UpdateSelections restores this value when no
	/// player selects the button.
	/// </summary>
	protected override void Awake()
	{
		if(border)
		{
			_defaultBorderAlpha = border.color.a;
		}
		
		base.Awake();
		
		if(autoInitCharacter)
			InitCharacter(); // initialize defaults (locking, etc.)
	}
	
	public virtual void InitCharacter()
	{
		// If no HeroInfo exists for characterID, nothing below runs and the button keeps its
		// current state.
		HeroInfo heroInfo = HeroInfo.GetHeroInfoByID(characterID);
		if(heroInfo)
		{
			// Placeholder or store-hidden heroes never reach SetCharacter, so _heroInfo stays null
			// and Refresh returns early unless the ID is RANDOM.
			if(!heroInfo.placeholder && !heroInfo.HiddenInStore)
			{

				SetCharacter(heroInfo);
				
				// The hero counts as locked only when the store reports it locked for the main
				// player's progress and its storeID is also absent from the merged unlock list.
				// textureCharacter must be assigned, since it is used without a check.
				if(!StoreManager.Instance.IsItemUnlocked(MenuSelections.Instance.MainPlayerProgress, heroInfo) &&
                    !MenuSelections.Instance.mergedUnlockedCharactersAndScenes.Contains(heroInfo.storeID)) // character locked?
				{
					if(iconLocked)
					{
						iconLocked.SetActive(true);
					}
					this.textureCharacter.color = colorLocked;
					
					if(!canBeSelectedIfLocked)
						SetEnabled(false, false, false);
				}
				else // character is unlocked
				{
					SetEnabled(true, false, false);
					
					if(iconLocked)
					{
						iconLocked.SetActive(false);
					}
					this.textureCharacter.color = Color.white;
				}
			}
			else // removing the character selection button if it is placeholder
			{
				SetEnabled(false, false, false);
			}
		}
	}



	// UPDATE SELECTION
	public override void UpdateSelections()
	{
		// The colours are assigned by selection order, not by player index. For example, if
		// players 1 and 3 select this button, c1 becomes player 1's colour and c2 becomes player
		// 3's, while c3 and c4 keep the colours of players 2 and 3.
		UIOptions uiOptions = EntryPoint.GLOBAL_CONFIG.uiOptions;
		
		int numSelections = 0;
		
		Color c1 = uiOptions.GetPlayerColor(0); // default color for the first player selection
		Color c2 = uiOptions.GetPlayerColor(1); // default color for the second player selection
		Color c3 = uiOptions.GetPlayerColor(2); // default color for the third player selection
		Color c4 = uiOptions.GetPlayerColor(3); // default color for the 4th player selection
		
		// Hide or show a number above the selecting player heart.
		if(playerNumberSelections.Length > 0)
		{
			// The number markers always use their own player's colour; only their visibility
			// changes below.
			playerNumberSelections[0].color = c1;
			playerNumberSelections[1].color = c2;
			playerNumberSelections[2].color = c3;
			playerNumberSelections[3].color = c4;
		}
		
		for(int i=0; i<4; ++i)
		{
			if(_selections[i]) // player (i) selected this widget
			{
				if(playerNumberSelections.Length > 0)
				{
					playerNumberSelections[i].gameObject.SetActive(true);
				}
				
				numSelections += 1;
				
				switch(numSelections)
				{
				case 1: c1 = uiOptions.GetPlayerColor(i); break;
				case 2: c2 = uiOptions.GetPlayerColor(i); break;
				case 3: c3 = uiOptions.GetPlayerColor(i); break;
				case 4: c4 = uiOptions.GetPlayerColor(i); break;
				}
			}
			else
			{ // Hide number if this widget is not selected by chosen player
				if(playerNumberSelections.Length > 0)
				{
					playerNumberSelections[i].gameObject.SetActive(false);
				}					
			}
		}
		
		// The border's alpha switches between borderAlphaWhenSelected and the value recorded in
		// Awake.
		if(numSelections > 0)
		{
			SetBorderAlpha(borderAlphaWhenSelected);
			
			// show selection icons if this character is selected
			SetSelectionsEnabled(true, numSelections); 
			
			// Every slot first takes c1, so a single selector fills all slots with its colour.
			// When there are more selectors, slots are overwritten below in the same layout
			// SetSelectionsEnabled uses.
			for(int i=0, n=playerSelections.Length; i<n; ++i)
			{
				playerSelections[i].color = c1;
				readySelections[i].color = c1;
			}
			
			// With 2 selectors, slots 0 and 2 get c1 and slots 1 and 3 get c2. With 3, slot 2 gets
			// c3 and slot 3 stays c2. With 4, each slot k gets the colour of the (k+1)-th
			// selector. These branches index slots up to 3, so both arrays need four entries.
			if(numSelections > 1)
			{
				playerSelections[1].color = c2;
				readySelections[1].color = c2;
				
				playerSelections[3].color = c2;
				readySelections[3].color = c2;
				
				if(numSelections == 3)
				{
					playerSelections[2].color = c3;
					readySelections[2].color = c3;
				}
				
				if(numSelections == 4)
				{
					playerSelections[3].color = c4;
					readySelections[3].color = c4;
				}
			}
		}
		else
		{
			SetBorderAlpha(_defaultBorderAlpha);
			
			// hide icons if current character is not selected!
			SetSelectionsEnabled(false, numSelections); 
		}
		
		Refresh();
	}


	/// <summary>
	/// Shows, per slot, either the normal marker or the ready marker. The ready marker is used when
	/// the slot's player has LobbyStatus CharacterSelectReady. Slots go to selectors in ascending
	/// player index, using the same layout as the colours in UpdateSelections.
	/// </summary>
	protected virtual void SetSelectionsEnabled(bool enabled, int selectionsCount)
	{
		switch(selectionsCount)
		{
		// All markers are hidden regardless of enabled.
		case 0: // no selections
			for(int i=0, n=playerSelections.Length; i<n; ++i) 
			{
				playerSelections[i].gameObject.SetActive(false);
				readySelections[i].gameObject.SetActive(false);
			}
			break;
			
		case 1: // single selection
			// Only the first set flag is used; the inner break stops the search once all slots
			// have been set for that player.
			for(int p=0; p<4; ++p)
			{
				if(_selections[p]) // show the first selection from the provided ones
				{
					PlayerSetup playerSetup = MenuSelections.Instance.GetPlayerSetup(p);
					
					for(int i=0, n=playerSelections.Length; i<n; ++i)
					{
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[i].gameObject.SetActive(!enabled);
							readySelections[i].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[i].gameObject.SetActive(enabled);
							readySelections[i].gameObject.SetActive(!enabled);
						}
					}
					break;
				}
			}
			break;
			
		case 2: // double selection - show icon side by side
			// The first selector drives slots 0 and 2, and the second drives slots 1 and 3.
			int first = 1;
			for(int p=0; p<4; ++p)
			{
				if(_selections[p])
				{
					PlayerSetup playerSetup = MenuSelections.Instance.GetPlayerSetup(p);
					
					switch(first)
					{
					case 1:
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[0].gameObject.SetActive(!enabled);
							readySelections[0].gameObject.SetActive(enabled);
							playerSelections[2].gameObject.SetActive(!enabled);
							readySelections[2].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[0].gameObject.SetActive(enabled);
							readySelections[0].gameObject.SetActive(!enabled);
							playerSelections[2].gameObject.SetActive(enabled);
							readySelections[2].gameObject.SetActive(!enabled);
						}
						break;
					case 2:
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[1].gameObject.SetActive(!enabled);
							readySelections[1].gameObject.SetActive(enabled);
							playerSelections[3].gameObject.SetActive(!enabled);
							readySelections[3].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[1].gameObject.SetActive(enabled);
							readySelections[1].gameObject.SetActive(!enabled);
							playerSelections[3].gameObject.SetActive(enabled);
							readySelections[3].gameObject.SetActive(!enabled);
						}
						break;
					}
					first += 1;
				}
			}
			break;
			
		case 3: // triple selection - show icons side by side
			// The first selector drives slot 0, the second drives slots 1 and 3, and the third
			// drives slot 2.
			int second = 1;
			for(int p=0; p<4; ++p)
			{
				if(_selections[p])
				{
					PlayerSetup playerSetup = MenuSelections.Instance.GetPlayerSetup(p);
					
					switch(second)
					{
					case 1:
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[0].gameObject.SetActive(!enabled);
							readySelections[0].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[0].gameObject.SetActive(enabled);
							readySelections[0].gameObject.SetActive(!enabled);
						}
						break;
					case 2:
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[1].gameObject.SetActive(!enabled);
							readySelections[1].gameObject.SetActive(enabled);
							playerSelections[3].gameObject.SetActive(!enabled);
							readySelections[3].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[1].gameObject.SetActive(enabled);
							readySelections[1].gameObject.SetActive(!enabled);
							playerSelections[3].gameObject.SetActive(enabled);
							readySelections[3].gameObject.SetActive(!enabled);
						}
						break;
					case 3:
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[2].gameObject.SetActive(!enabled);
							readySelections[2].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[2].gameObject.SetActive(enabled);
							readySelections[2].gameObject.SetActive(!enabled);
						}
						break;
					}
					second += 1;
				}
			}
			break;
			
		case 4: // four selections - show all icons side by side
			// Each selector k, counting from 1, drives slot k-1 alone.
			int third = 1;
			for(int p=0; p<4; ++p)
			{
				if(_selections[p])
				{
					PlayerSetup playerSetup = MenuSelections.Instance.GetPlayerSetup(p);
					
					switch(third)
					{
					case 1:
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[0].gameObject.SetActive(!enabled);
							readySelections[0].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[0].gameObject.SetActive(enabled);
							readySelections[0].gameObject.SetActive(!enabled);
						}
						break;
					case 2:
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[1].gameObject.SetActive(!enabled);
							readySelections[1].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[1].gameObject.SetActive(enabled);
							readySelections[1].gameObject.SetActive(!enabled);
						}
						break;
					case 3:
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[2].gameObject.SetActive(!enabled);
							readySelections[2].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[2].gameObject.SetActive(enabled);
							readySelections[2].gameObject.SetActive(!enabled);
						}
						break;
					case 4:
						if(playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
						{
							playerSelections[3].gameObject.SetActive(!enabled);
							readySelections[3].gameObject.SetActive(enabled);
						}
						else
						{
							playerSelections[3].gameObject.SetActive(enabled);
							readySelections[3].gameObject.SetActive(!enabled);
						}
						break;
					}
					third += 1;
				}
			}
			break;
		}
	}

	public void SetCharacter(HeroInfo heroInfo)
	{
		this._heroInfo = heroInfo;
		
		// The collider is re-enabled whenever a hero is assigned.
		Collider collider = this.GetComponent<Collider>();
		if(collider)
		{
			collider.enabled = true;
		}
		
		Refresh();
	}
	

	protected void SetBorderAlpha(float alpha)
	{
		if(border)
		{
			Color color = border.color;
			// Clamping keeps out-of-range input valid; for example, 1.5 becomes 1 and -0.2 becomes
			// 0.
			color.a = Mathf.Clamp(alpha, 0f, 1f);
			border.color = color;
		}
	}
	
	public virtual void Refresh()
	{
		// RANDOM shows the localized "RANDOM" label even when no HeroInfo is assigned, and leaves
		// the texture untouched.
		if(characterID == CharacterID.RANDOM)
		{
			this.labelName.text = Localization.Get("RANDOM", true);
		}
		else
		{
			// Without a hero, the method returns before the label is activated.
			if(!_heroInfo)
			{
				return;
			}
			// Placeholders show the "COMMON" label and keep whatever texture is already set.
			if(_heroInfo.placeholder)
			{
				this.labelName.text = Localization.Get("COMMON", true);
			}
			else
			{
				this.labelName.text = Localization.Get(_heroInfo.displayName, true);
				this.textureCharacter.mainTexture = _heroInfo.storeIcon;	
			}
		}
		
		labelName.gameObject.SetActive(true);
	}

	protected float _defaultBorderAlpha = 0f;

	/// <summary>
	/// Indices above 3 return false instead of reading _selections, which the other members index
	/// only from 0 to 3.
	/// </summary>
	public bool IsSelectedBy(int playerIndex)
	{
		if(playerIndex > 3)
			return false;
		return _selections[playerIndex];
	}
}
