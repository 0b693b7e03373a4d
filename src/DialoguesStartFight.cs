using UnityEngine;

/// <summary>
/// Every pre-fight dialogue, looked up by the pair of characters.
/// </summary>
public class DialoguesStartFight : ScriptableObject
{
	public DialogueTree[] dialogueTrees = new DialogueTree[0];
}
