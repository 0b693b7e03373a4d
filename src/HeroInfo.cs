/*
 * Store item describing one playable hero: its in-game character config, textures, color
 * variations, taunts, win poses and asset bundle caches. Color lookups clamp indices into range,
 * and the static finders scan the global store's character list for a matching enum value or its
 * name.
 */
using UnityEngine;
using System;

using Steamworks;




[Serializable]
public class HeroInfo : StoreItem {
	public string ufeCharacterEditorPath;
	// this is the config ufe character info that will be spawned ingame // this will be loaded afterwards

	[System.NonSerialized]
	BrawlerCharacterInfo _ufeCharacter;
	/// <summary>
	/// Resolved lazily, only in play mode and only when an editor path is set, from the first
	/// reference of the in-game bundle cache. The result is kept until ClearUFECharacter and is not
	/// serialized.
	/// </summary>
	public BrawlerCharacterInfo UFECharacter{
		get{  
			if (_ufeCharacter == null && !string.IsNullOrEmpty(ufeCharacterEditorPath) && Application.isPlaying) {
				_ufeCharacter = (BrawlerCharacterInfo)InGameAssetBundleCache.references[0];
			}
			return _ufeCharacter; 
		}
	}

	public string arcadeModeStage;

	public Texture2D textureHeroShard;
	public Texture2D textureHeroStats;
	public Texture2D textureHeroDialogueBubble;

	public CharacterID characterID;

	public CharacterColorInfo[] colorVariations;
	public CharacterColorInfo colorVariationMasterySilver;
	public CharacterColorInfo colorVariationMasteryGold;
	public CharacterColorInfo[] colorVariationsTeamRed;
	public CharacterColorInfo[] colorVariationsTeamBlue;

	public StoreTaunt[] taunts;
	public StoreWinPose[] winPoses;

	public CharacterMoveBase[] characterMovesForListing;
	public CharacterLoreBase lore;

	public UnityEngine.ShaderVariantCollection shaderVariant;


	// mastery Character Variations
	public CharacterID masteryCharacterVariantUnlockV1 = CharacterID.RANDOM;
	public CharacterID masteryCharacterVariantUnlockV2 = CharacterID.RANDOM;
	public CharacterID masteryCharacterVariantUnlockV3 = CharacterID.RANDOM;

	public int masteryStageUnlockStoreID = -1;




	// the string representation of the character id
	string _characterId;
	/// <summary>
	/// Caches characterID.ToString() on first read; later changes to characterID do not update it.
	/// </summary>
	public string CharacterId{
		get { 
			if (string.IsNullOrEmpty (_characterId)) {
				_characterId = characterID.ToString ();
			}
			return _characterId;
		}
	}

	public AssetBundleInfo MenuAssetBundleCache{
		get;
		set;
	}

	public AssetBundleInfo InGameAssetBundleCache{
		get;
		set;
	}

	/// <summary>
	/// Clamps the index, then strips folders and extension: index 9 with three variations reads
	/// entry 2, and "Colors/Red/hero_red.asset" gives "hero_red". Only the text before the first
	/// dot is kept.
	/// </summary>
	public string GetColorVariationName(int colorIndex){
		colorIndex = Mathf.Clamp (colorIndex, 0, colorVariations.Length - 1);
		string path = colorVariations [colorIndex].inGameColorPath;
		string []pathParts = path.Split (new char[]{ '/' });
		pathParts = pathParts [pathParts.Length - 1].Split (new char[]{ '.' });
		return pathParts [0];
	}

	public string GetColorVariantAssetbundleName(int colorIndex){
		colorIndex = Mathf.Clamp (colorIndex, 0, colorVariations.Length - 1);
		return colorVariations [colorIndex].inGameColorAssetbundlePath;
	}

	/// <summary>
	/// Unlike the other color lookups, this one returns null for an empty array before clamping.
	/// </summary>
	public CharacterColorInfo GetColorVariation(int colorIndex){
		if (colorVariations.Length == 0) {
			return null;
		}
		colorIndex = Mathf.Clamp (colorIndex, 0, colorVariations.Length - 1);
		return colorVariations [colorIndex];
	}

	public static HeroInfo GetHeroInfoByID(CharacterID characterId){
		for (int i = 0, this_len_stores_characters = EntryPoint.GLOBAL_CONFIG.store.characters.Length; i < this_len_stores_characters; i++) {
			HeroInfo heroInfo = EntryPoint.GLOBAL_CONFIG.store.characters [i];
			if (characterId == heroInfo.characterID) {
				return heroInfo;
			}
		}
		return null;
	}

	/// <summary>
	/// Compares against the cached enum name with ordinal, case-sensitive equality; the first match
	/// wins.
	/// </summary>
	public static HeroInfo GetHeroInfoByStringID(string characterId){
		for (int i = 0, this_len_stores_characters = EntryPoint.GLOBAL_CONFIG.store.characters.Length; i < this_len_stores_characters; i++) {
			HeroInfo heroInfo = EntryPoint.GLOBAL_CONFIG.store.characters [i];
			if (characterId == heroInfo.CharacterId) {
				return heroInfo;
			}
		}
		return null;
	}

	/// <summary>
	/// Compares by reference and returns 0 when not found, which looks the same as a match on the
	/// first entry.
	/// </summary>
	internal int GetColorVariationIndex (CharacterColorInfo _currentCharacterColor)
	{
		for (int i = 0; i<colorVariations.Length; i++) {
			if (colorVariations [i] == _currentCharacterColor) {
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// The next UFECharacter read then takes the config from the bundle cache again.
	/// </summary>
	public void ClearUFECharacter(){
		_ufeCharacter = null;
	}
}
