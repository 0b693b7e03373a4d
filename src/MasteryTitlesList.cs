/*
 * Builds a static dictionary of mastery titles keyed by character ID string. Each listed character
 * gets one title with its display key, unless it is a placeholder or hidden in the store.
 */
using System.Collections.Generic;

public class MasteryTitlesList
{
	public static Dictionary<string, MasteryTitleBase> mastryTitles;

	public static void Init()
	{
		// Each call replaces the dictionary. Calling it again rebuilds all entries instead of
		// throwing on duplicate keys.
		mastryTitles = new Dictionary<string, MasteryTitleBase>();
		AddMasteryTitle(CharacterID.hawk, "MT_FEATHERS");
		AddMasteryTitle(CharacterID.hawk_robohawk, "MT_ROBOHAWK");
		AddMasteryTitle(CharacterID.hawk_american_eagle, "MT_AMERICAN_EAGLE");
		AddMasteryTitle(CharacterID.hawk_plague, "MT_PLAGUE");
		AddMasteryTitle(CharacterID.drifter, "MT_DRIFTER");
		AddMasteryTitle(CharacterID.wrestler, "MT_JUAN");
		AddMasteryTitle(CharacterID.monkey, "MT_KING_APU");
		AddMasteryTitle(CharacterID.monkey_apunaut, "MT_APUNAUT");
		AddMasteryTitle(CharacterID.monkey_pimp, "MT_ELVIS");
		AddMasteryTitle(CharacterID.monkey_postapu, "MT_POSTAPU");
		AddMasteryTitle(CharacterID.walrus, "MT_OLAF");
		AddMasteryTitle(CharacterID.walrus_franky, "MT_FRANKIE");
		AddMasteryTitle(CharacterID.walrus_tiki, "MT_TIKI_OLAF");
		AddMasteryTitle(CharacterID.walrus_undead, "MT_UNDEAD_OLAF");
		AddMasteryTitle(CharacterID.frog, "MT_PACO");
		AddMasteryTitle(CharacterID.frog_mecha, "MT_MECHA_FROG");
		AddMasteryTitle(CharacterID.frog_mexican, "MT_MEX_FROG");
		AddMasteryTitle(CharacterID.frog_shark, "MT_SHARK");
		AddMasteryTitle(CharacterID.cat, "MT_SEPHIRA");
		AddMasteryTitle(CharacterID.cat_demon, "MT_CAT_DEMON");
		AddMasteryTitle(CharacterID.cat_druid, "MT_DRUID");
		AddMasteryTitle(CharacterID.cat_insect, "MT_INSECT");
		AddMasteryTitle(CharacterID.hedgehog, "MT_VOLT");
		AddMasteryTitle(CharacterID.hedgehog_post_rat, "MT_POSTRAT");
		AddMasteryTitle(CharacterID.hedgehog_rocker, "MT_ROCKER");
		AddMasteryTitle(CharacterID.hedgehog_sea_monster, "MT_SEA_MONSTER");
		AddMasteryTitle(CharacterID.cameo, "MT_YOOKA");
	}

	/// <summary>
	/// Characters that are skipped get no entry, so lookups by their ID must handle a missing key.
	/// </summary>
	private static void AddMasteryTitle(CharacterID characterID, string displayName)
	{
		HeroInfo heroInfoByID = HeroInfo.GetHeroInfoByID(characterID);
		if (!heroInfoByID.placeholder && !heroInfoByID.HiddenInStore)
		{
			ItemRarity itemRarity = heroInfoByID.itemRarity;
			// Common is raised to Rare; any other rarity keeps the hero's own value.
			if (itemRarity == ItemRarity.Common)
			{
				itemRarity = ItemRarity.Rare;
			}
			MasteryTitleBase value = new MasteryTitleBase(heroInfoByID, displayName, itemRarity);
			// Dictionary.Add throws ArgumentException if two listed characters share a CharacterId
			// string.
			mastryTitles.Add(heroInfoByID.CharacterId, value);
		}
	}
}
