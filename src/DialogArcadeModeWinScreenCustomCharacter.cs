/*
 * Holds the character texture and dialogue label for one of the win screen's speech bubbles.
 */
using UnityEngine;

public class DialogArcadeModeWinScreenCustomCharacter : MonoBehaviour
{
	public UITexture textureCharacter;

	public UILabel dialogueText;
}
