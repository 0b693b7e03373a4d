/*
 * Serializable data holding string keys for a character's lore title and its paragraphs.
 */
using System;

[Serializable]
public class CharacterLoreBase
{
	public string loreTitleKey;

	public string[] loreParagraphsKeys;
}
