/*
 * Serializable display data for one character move: attack type, text keys, a skill texture, and
 * flags for the special-skills list and name override.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterMoveBase
{
	public BrawlerAttackType attackType;

	public string otherAttackTypeKey;

	public bool showInSpecialSkills;

	public string customCharacterNameKey;

	public bool overrideWithCharacterName = true;

	public string titleKey;

	public string descriptionKey;

	public Texture2D textureSkill;
}
