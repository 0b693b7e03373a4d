/*
 * Shows a short exchange between two fighters before a match. It picks the dialogue tree for the
 * pair, then shows one line at a time in a left or right bubble as the main player presses
 * Confirm. It tells GameplayController to end the dialogue pause once the lines run out or Start
 * is pressed. ShowDialogueBetween2Characters sets up the tree and shows the first line;
 * currentLineIndex then points at the next line to show.
 */
using UnityEngine;

public class GameplayDialogueManager : BaseMenuView{

	public DialoguesStartFight dialoguesStartFight;
	public UICharacterDialogue dialogueBubbleLeft;

	public UICharacterDialogue dialogueBubbleRight;

	private DialogueTree CurrentDialogueTree;

	private HeroInfo mainHero;
	private HeroInfo opponentHero;
	private UICharacterDialogue currentDialogueBubble;

	int currentLineIndex = 0;

	/// <summary>
	/// First looks for a tree whose main character matches exactly and whose secondary is the
	/// opponent's base variant, then falls back to the base variants of both. With no match the
	/// tree stays null and no line is shown.
	/// </summary>
	void InitDialogueTree(CharacterID character1, CharacterID character2) {
		CurrentDialogueTree = null;
		foreach(DialogueTree tree in dialoguesStartFight.dialogueTrees) {
			if(tree.mainCharacter == character1 && tree.secondaryCharacter == StoreManager.CharacterVariationBase(character2)) {
				CurrentDialogueTree = tree;
				break;
			}
		}

		if(CurrentDialogueTree == null)
		{
			foreach(DialogueTree tree in dialoguesStartFight.dialogueTrees) {
				if(tree.mainCharacter == StoreManager.CharacterVariationBase(character1) && tree.secondaryCharacter == StoreManager.CharacterVariationBase(character2)) {
					CurrentDialogueTree = tree;
					break;
				}
			}
		}



		mainHero = HeroInfo.GetHeroInfoByID(character1);
		opponentHero = HeroInfo.GetHeroInfoByID(character2);

		currentLineIndex = 0;

		dialogueBubbleLeft.gameObject.SetActive(false);
		dialogueBubbleRight.gameObject.SetActive(false);

	}

	/// <summary>
	/// Hides the previous bubble first. Opponent lines go in the right bubble with the portrait
	/// flipped, and lines of the main character or its base variant go left. A line spoken by
	/// neither leaves no bubble visible. The last line is flagged so its bubble shows no next
	/// arrow.
	/// </summary>
	void ShowLine(int index)
	{
		if(CurrentDialogueTree != null) {
			if(currentDialogueBubble != null) {
				currentDialogueBubble.gameObject.SetActive(false);
			}

			DialogueLine line = CurrentDialogueTree.dialogueLines[index];
			
			if(opponentHero != null && line.character == StoreManager.CharacterVariationBase(opponentHero.characterID)) {
				currentDialogueBubble = dialogueBubbleRight;
				dialogueBubbleRight.Show(opponentHero.textureHeroDialogueBubble, CurrentDialogueTree.dialogueLines[index].Text(mainHero, opponentHero), (index == CurrentDialogueTree.dialogueLines.Length-1), true);
			}
			else if(mainHero != null && (line.character == mainHero.characterID || line.character == StoreManager.CharacterVariationBase(mainHero.characterID)) ) {
				currentDialogueBubble = dialogueBubbleLeft;
				dialogueBubbleLeft.Show(mainHero.textureHeroDialogueBubble, CurrentDialogueTree.dialogueLines[index].Text(mainHero, opponentHero), (index == CurrentDialogueTree.dialogueLines.Length-1), false);
			}
		}
	}

	public override void Show(bool fromHistory) {
		gameObject.SetActive(true);
		base.Show (fromHistory);
	}

	public void ShowDialogueBetween2Characters(CharacterID main, CharacterID opponent){
		InitDialogueTree (main, opponent);
		ShowLine (currentLineIndex);
		currentLineIndex++;
	}

	/// <summary>
	/// Only the main player's Confirm and Start are handled here; every other input goes to the
	/// base view.
	/// </summary>
	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		if (playerIndex == BaseMenuView.mainPlayerIndex)
		{
			switch(btn){
			case MenuInputButton.Confirm:
	
				// With no matching tree the bubble and tree may be null here; Confirm then closes
				// the dialogue.
				if(currentDialogueBubble == null || CurrentDialogueTree == null || currentDialogueBubble.FinishedShowingAllText) {
					if(CurrentDialogueTree != null && CurrentDialogueTree.dialogueLines.Length > currentLineIndex) {
						ShowLine(currentLineIndex);
						currentLineIndex ++;
					}else {
						// close
						GameplayController.Instance.PauseGameForDialogues(false, CharacterID.RANDOM, CharacterID.RANDOM);
					}
				}else {
					currentDialogueBubble.SkipTextAnimation();
				}
				break;
			case MenuInputButton.Start:
				GameplayController.Instance.PauseGameForDialogues(false, CharacterID.RANDOM, CharacterID.RANDOM);
				break;
			default:
				base.HandleButtonPress(	playerIndex, btn);
				break;
			}
		}
		else
		{
			base.HandleButtonPress(	playerIndex, btn);
		}
	}

	protected override void Initialize()
	{
		base.Initialize();

	}


	public override void Hide(bool isInHistory)
	{

		base.Hide(isInHistory);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Uses activeSelf, so it reports true even when a parent is inactive.
	/// </summary>
	public override bool IsVisible()
	{
		
		return gameObject.activeSelf;

	}
}
