/*
 * Store item for one character color, holding HUD and dead textures plus prefab, color and bundle
 * paths.
 */
using UnityEngine;
using System;

[Serializable]
public class CharacterColorInfo : StoreItem {

	[Header("UI Textures")]
	[Space(10)]
	public Texture2D HUDTexture;
	public Texture2D deadTexture;

	[Header("Character materials")]
	[Space(10)]
	public string characterPrefabPath;
	public string inGameColorPath;
	public string inGameColorAssetbundlePath;



}
