using System;

/// <summary>
/// The lines two characters exchange before a fight, main character first.
/// </summary>
[Serializable]
public class DialogueTree
{
	public CharacterID mainCharacter;
	public CharacterID secondaryCharacter;
	public DialogueLine[] dialogueLines = new DialogueLine[0];
}
