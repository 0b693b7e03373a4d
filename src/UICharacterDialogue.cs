/*
 * A single speech bubble. Show sets the portrait at its texture's pixel size, sets the text and a
 * horizontal flip for right-side speakers, then plays a sound.
 */
using UnityEngine;

public class UICharacterDialogue : MonoBehaviour {

	public UITexture textureCharacter;
	public UILabel labelText;
	public GameObject arrowNext;
	public UITypewriterEffect typeWriterEffect;
	public SoundEffect soundShow;

	private bool _lastLineInDialogueTree;

	private bool finishedShowingAllText = false;
	public bool FinishedShowingAllText { get { return finishedShowingAllText; } }

	public void Show(Texture2D characterTexture, string text, bool lastLine, bool onRight = false)
	{
		// characterTexture must not be null, since its width and height are read.
		textureCharacter.mainTexture = characterTexture;
		textureCharacter.width = characterTexture.width;
		textureCharacter.height = characterTexture.height;
		labelText.text = text;

		if(onRight) {
			textureCharacter.flip = UIBasicSprite.Flip.Horizontally;
		}else {
			textureCharacter.flip = UIBasicSprite.Flip.Nothing;
		}

		_lastLineInDialogueTree = lastLine;
		finishedShowingAllText = false;
		arrowNext.SetActive(false);


		gameObject.SetActive(true);
		// Called straight away, so FinishedShowingAllText is true as soon as Show returns, and the
		// arrow appears unless this is the last line.
		ShowArrowNext ();
		Singleton<AudioManager>.Instance.PlaySound(soundShow, null, 0);
	}

	public void ShowArrowNext() {
		finishedShowingAllText = true;
		if(_lastLineInDialogueTree) {
			arrowNext.SetActive(false);
		}else {
			arrowNext.SetActive(true);
		}
	}

	internal void SkipTextAnimation ()
	{
		return;
	}
}
