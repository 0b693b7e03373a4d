/*
 * Renders one hero tile in the gallery grid. A locked hero shows a shards-required panel. An
 * unlocked hero shows an unlocked-items count and, when a level label is assigned, its level.
 * Selection handling counts which of four player slots select the tile, sets the border alpha,
 * toggles the player selection markers, and then calls Refresh so the name label follows the
 * selection state.
 */
using UnityEngine;

public class HeroDetailsButton : CharacterButton
{
	public UILabel labelCharacterItemsUnlocked;
	public UILabel labelShardsRequired;
	public UILabel labelCharacterLevel;
	
	public bool showCharacterNameWhenSelected = true;
	public bool showItemsUnlockedPerCharacter = true;

	public override void InitCharacter()
	{
		base.InitCharacter();

		HeroInfo brawlerInfo = HeroInfo.GetHeroInfoByID(characterID);
				
		// Locking is checked first, and the early return keeps the items panel hidden for locked
		// heroes whatever showItemsUnlockedPerCharacter says.
		bool isUnlocked = Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, brawlerInfo);
		
		if (isUnlocked == false)
		{
			labelShardsRequired.transform.parent.gameObject.SetActive(true);
			labelCharacterItemsUnlocked.transform.parent.gameObject.SetActive(false);
			return;
		}

		if (showItemsUnlockedPerCharacter)
		{
			int total    = 0;
			int unlocked = 0;
			
			// ItemsPerCharacter returns the total and fills unlocked through out. The label then
			// reads, for example, "7/12".
			total = Singleton<StoreManager>.Instance.ItemsPerCharacter(Singleton<MenuSelections>.Instance.MainPlayerProgress, characterID, out unlocked);
			
			labelShardsRequired.transform.parent.gameObject.SetActive(false);
			labelCharacterItemsUnlocked.transform.parent.gameObject.SetActive(true);

			labelCharacterItemsUnlocked.text = unlocked + "/" + total;

			// Unity's implicit bool conversion skips the level text when no label is assigned in
			// the inspector.
			if(labelCharacterLevel)
			{
				labelCharacterLevel.text = Singleton<StoreManager>.Instance.GetCharacterLevel(Singleton<MenuSelections>.Instance.MainPlayerProgress, characterID.ToString()).ToString();
			}
		}
		else
		{
			labelShardsRequired.transform.parent.gameObject.SetActive(false);
			labelCharacterItemsUnlocked.transform.parent.gameObject.SetActive(false);
		}
	}
	
	public override void Refresh() 
	{
		base.Refresh();
		
		if (showCharacterNameWhenSelected)
		{
			// With the flag on, the name is visible only while the tile is selected.
			labelName.gameObject.SetActive(IsSelected);
		}
		else 
		{
			labelName.gameObject.SetActive(false);
		}
	}
	
	protected override void SetSelectionsEnabled(bool enabled, int selectionsCount)
	{
		switch(selectionsCount)
		{
			// A count of zero hides every marker, whatever the enabled flag is.
			case 0:
			for(int pSel = 0, pSelL = playerSelections.Length; pSel < pSelL; pSel++)
			{
				playerSelections[pSel].gameObject.SetActive(false);
			}
			break;
			
			// For one selection, the first selected slot found among the four sets every marker to
			// the enabled flag, and the inner break stops further checks. Counts above one match
			// no case and leave the markers unchanged.
			case 1:
			for (int p = 0; p < 4; p ++)
			{
				if (_selections[p])
				{
					for(int pSel = 0, pSelL = playerSelections.Length; pSel < pSelL; pSel++)
					{
						playerSelections[pSel].gameObject.SetActive(enabled);
					}
					break;
				}
			}
			break;
		}
	}
	
	public override void UpdateSelections() 
	{  
		UIOptions UIoptions = EntryPoint.GLOBAL_CONFIG.uiOptions;
		
		// Counts how many of the four player slots currently select this tile. Any count above
		// zero uses the selected border alpha.
		int selectionsCount = 0;
		for (int p = 0; p < 4; p ++)
		{
			if (_selections[p])
			{
				selectionsCount ++;
			}
		}
		
		if (selectionsCount > 0)
		{
			SetBorderAlpha(borderAlphaWhenSelected);
			SetSelectionsEnabled(true, selectionsCount);
		}
		else 
		{
			SetBorderAlpha(_defaultBorderAlpha);
			SetSelectionsEnabled(false, selectionsCount);
		}
		// Refresh runs last so the name label reflects the selection state that was just applied.
		Refresh();
	}
}
