/*
 * Tower completion screen: it plays the story ending for the arcade character one slide at a time
 * and then opens the credits. Refresh looks up the ending for the exact character and, if none
 * matches, for the character's base variation. It then sets the title and shows slide 0; if the
 * hero cannot be found it goes straight to the credits. Each slide shows an image and a dialogue
 * line in the Yooka, Laylee or default bubble. Confirm steps forward and Back steps back, with the
 * first slide as the lower limit.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class DialogArcadeModeWinScreen : BaseMenuView
{
	public UILabel labelDialogTitle;

	public DialogArcadeModeWinScreenCustomCharacter dialogueBubbleYooka;

	public DialogArcadeModeWinScreenCustomCharacter dialogueBubbleLaylee;

	public DialogArcadeModeWinScreenCustomCharacter dialogueDefault;

	public UITexture textureCharacter;

	public ArcadeStoryEndings arcadeStoryEndings;

	public GameObject arrowFinalLine;

	public TypewriterEffect typeWriterEffect;

	private StoryEndingPerCharacter currentStoryEnding;

	/// <summary>
	/// Current position in currentStoryEnding.storyParts; ShowSlide and ShowArrow both read this
	/// field.
	/// </summary>
	private int slideIndex;

	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}

	public override void Refresh()
	{
		base.Refresh();
		CharacterID arcadeModePlayerCharacterID = ProgressionData.ArcadeModePlayerCharacterID;
		ArcadeModeManager.Tower arcadeModeTower = ProgressionData.ArcadeModeTower;
		currentStoryEnding = null;
		StoryEndingPerCharacter[] storyEndings = arcadeStoryEndings.arcadeStoryEndings;
		// Takes the first ending whose base character equals the character exactly.
		foreach (StoryEndingPerCharacter storyEndingPerCharacter in storyEndings)
		{
			if (storyEndingPerCharacter.baseCharacter == arcadeModePlayerCharacterID)
			{
				currentStoryEnding = storyEndingPerCharacter;
				break;
			}
		}
		// Falls back to the ending of the character's base variation when no exact entry exists.
		if (currentStoryEnding == null)
		{
			storyEndings = arcadeStoryEndings.arcadeStoryEndings;
			foreach (StoryEndingPerCharacter storyEndingPerCharacter2 in storyEndings)
			{
				if (storyEndingPerCharacter2.baseCharacter == StoreManager.CharacterVariationBase(arcadeModePlayerCharacterID))
				{
					currentStoryEnding = storyEndingPerCharacter2;
					break;
				}
			}
		}
		HeroInfo heroInfoByID = HeroInfo.GetHeroInfoByID(arcadeModePlayerCharacterID);
		if (heroInfoByID != null)
		{
			labelDialogTitle.text = string.Format(Localization.Get("X_Y_ARCADE_TOWER_COMPLETE_TITLE"), Localization.Get(heroInfoByID.displayName), ArcadeModeManager.TextTowerDifficulty(arcadeModeTower));
			slideIndex = 0;
			ShowSlide(slideIndex);
		}
		else
		{
			Debug.LogError("NO HERO ANYMORE");
			BaseMenuController<MainMenuController>.Instance.ShowCredits();
		}
	}

	/// <summary>
	/// Only the bubble matching the slide's actor is left active; every actor other than Yooka and
	/// Laylee uses the default bubble. The arrow is hidden for each new slide until ShowArrow is
	/// called.
	/// </summary>
	private void ShowSlide(int SlideIndex)
	{
		textureCharacter.gameObject.SetActive(value: true);
		textureCharacter.mainTexture = currentStoryEnding.storyParts[slideIndex].storyImage;
		switch (currentStoryEnding.storyParts[slideIndex].dialogueActor)
		{
		case StoryEndingPerCharacter.StoryDialogueActor.Yooka:
			dialogueBubbleYooka.gameObject.SetActive(value: true);
			dialogueBubbleLaylee.gameObject.SetActive(value: false);
			dialogueDefault.gameObject.SetActive(value: false);
			dialogueBubbleYooka.dialogueText.text = Localization.Get(currentStoryEnding.storyParts[slideIndex].localizationKey);
			break;
		case StoryEndingPerCharacter.StoryDialogueActor.Laylee:
			dialogueBubbleYooka.gameObject.SetActive(value: false);
			dialogueBubbleLaylee.gameObject.SetActive(value: true);
			dialogueDefault.gameObject.SetActive(value: false);
			dialogueBubbleLaylee.dialogueText.text = Localization.Get(currentStoryEnding.storyParts[slideIndex].localizationKey);
			break;
		default:
			dialogueBubbleYooka.gameObject.SetActive(value: false);
			dialogueBubbleLaylee.gameObject.SetActive(value: false);
			dialogueDefault.gameObject.SetActive(value: true);
			dialogueDefault.dialogueText.text = Localization.Get(currentStoryEnding.storyParts[slideIndex].localizationKey);
			break;
		}
		arrowFinalLine.SetActive(value: false);
	}

	/// <summary>
	/// Shows the next-line arrow on every slide except the last, where Confirm leads to the credits
	/// instead.
	/// </summary>
	public void ShowArrow()
	{
		arrowFinalLine.SetActive(slideIndex != currentStoryEnding.storyParts.Length - 1);
	}

	public override void Show(bool fromHistory)
	{
		// Refresh runs before the object is activated, so the first slide's text and image are set
		// before the screen becomes visible.
		typeWriterEffect.enabled = false;
		Refresh();
		base.gameObject.SetActive(value: true);
		base.Show(fromHistory);
		Singleton<UIPlayerProfile>.Instance.SetVisible(isVisible: false);
	}

	public override void Hide(bool isInHistory)
	{
		base.gameObject.SetActive(value: false);
		base.Hide(isInHistory);
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		int mainIndex = mainPlayerIndex;
		if (playerIndex == mainIndex)
		{
			switch (btn)
			{
			case MenuInputButton.Back:
				// Back never goes below the first slide; on slide 0 it redraws slide 0.
				slideIndex--;
				if (slideIndex < 0)
				{
					slideIndex = 0;
				}
				ShowSlide(slideIndex);
				break;
			case MenuInputButton.Confirm:
				// Past the last slide the credits open; with 3 story parts, Confirm on slide 2
				// makes the index 3, which is not less than 3.
				slideIndex++;
				if (slideIndex >= currentStoryEnding.storyParts.Length)
				{
					BaseMenuController<MainMenuController>.Instance.ShowCredits();
				}
				else
				{
					ShowSlide(slideIndex);
				}
				break;
			default:
				base.HandleButtonPress(playerIndex, btn);
				break;
			}
		}
		else
		{
			base.HandleButtonPress(playerIndex, btn);
		}
	}
}
