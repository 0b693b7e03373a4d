/*
 * Describes one character's mastery title: the character, its display name and rarity, and
 * completion once the character's level reaches 14. It also keeps a one-way "seen" flag in
 * ProgressionData under "MASTERY_" plus the character ID.
 */
using UnityEngine;

public class MasteryTitleBase
{
	private string _visualizedId;

	private HeroInfo _character;

	private string _displayName;

	private ItemRarity _rarity = ItemRarity.Rare;

	public HeroInfo Character => _character;

	public string DisplayName => _displayName;

	public ItemRarity Rarity => _rarity;

	public bool Visualized
	{
		get
		{
			return ProgressionData.GetListItemVisualized(_visualizedId);
		}
		set
		{
			// Setting false only logs an error and still marks the item visualized; the flag
			// cannot be cleared here.
			if (!value)
			{
				Debug.LogError("Visualized = false: you can't set it to false");
			}
			ProgressionData.SetListItemVisualized(_visualizedId);
		}
	}

	public MasteryTitleBase(HeroInfo character, string displayName, ItemRarity rarity)
	{
		_character = character;
		_displayName = displayName;
		_rarity = rarity;
		// The key is fixed at construction, so each character's title shares one visualized flag.
		_visualizedId = "MASTERY_" + _character.CharacterId;
	}

	public bool IsCompleted(PlayerProgressInfo progress)
	{
		int characterLevel = Singleton<StoreManager>.Instance.GetCharacterLevel(progress, _character.CharacterId);
		if (characterLevel >= 14)
		{
			return true;
		}
		return false;
	}
}
