/*
 * Dialog that offers to resume or restart a saved single player run. Show subscribes the two
 * button handlers and Hide removes them, so alternating Show and Hide keeps exactly one
 * subscription each. Refresh fills in the saved hero's portrait, score and stage progress from
 * SinglePlayerManager.
 */
using UnityEngine;

public class SinglePlayerModeInProgress : BaseMenuView
{
    public UISelectableWidget buttonResume;
    public UISelectableWidget buttonStartNew;
    public UITexture texturePlayerCharacter;
    public UILabel labelScore;
    public UILabel labelProgress;

    public override bool IsVisible()
    {
        return base.gameObject.activeSelf;
    }

    public override void Refresh()
    {
        base.Refresh();

        HeroInfo heroInfo = HeroInfo.GetHeroInfoByID(Singleton<SinglePlayerManager>.Instance.GetCurrentHero());
        // The portrait uses the HUD texture at the saved colour index, which must be a valid index
        // into the hero's colorVariations.
        texturePlayerCharacter.mainTexture = heroInfo.colorVariations[ProgressionData.SinglePlayerCharacterColorIndex].HUDTexture;
        labelScore.text = "Score: " + Singleton<SinglePlayerManager>.Instance.GetCurrentScore();
        labelProgress.text = "Progress: " + Singleton<SinglePlayerManager>.Instance.GetCurrentDifficulityProgress() + " / " + Singleton<SinglePlayerManager>.Instance.GetTotalStagesOnLeve();
    }

    public override void Show(bool fromHistory)
    {
        base.gameObject.SetActive(true);
        base.Show(fromHistory);

        buttonResume.OnButtonClick += ButtonResume_OnButtonClick;
        buttonStartNew.OnButtonClick += ButtonStartNew_OnButtonClick;

        Refresh();
    }

    void ButtonResume_OnButtonClick(UISelectableWidget arg1, int arg2)
    {
        GameModeHandler.ActiveMenuController.PreviousView(); //hide and show this menu

        // The saved hero plays the saved run's next mode.
        PlayerSetup playerOne = Singleton<MenuSelections>.Instance.GetPlayerSetup(0);
        playerOne.CharacterId = ProgressionData.SinglePlayerCharacterID.ToString();
        playerOne.ColorIndex = ProgressionData.SinglePlayerCharacterColorIndex;
        playerOne.GearId = ProgressionData.SinglePlayerCharacterGearId;
        // The resume path starts the match directly with true. The new-run path instead goes
        // through LocalMenuView.StartSinglePlayerMode and character select.
        Singleton<SinglePlayerManager>.Instance.StartNewMatch(true);
    }

    void ButtonStartNew_OnButtonClick(UISelectableWidget arg1, int arg2)
    {
        // Saved progress is cleared before the dialog closes and the normal new-run setup runs.
        Singleton<SinglePlayerManager>.Instance.ResetSinglePlayerProgress();
        GameModeHandler.ActiveMenuController.PreviousView(); //hide and show this menu

        BaseMenuController<MainMenuController>.Instance.localMenuView.StartSinglePlayerMode();
    }

    public override void Hide(bool isInHistory)
    {
        // Unsubscribing here pairs with the subscriptions in Show, so handlers don't pile up over
        // repeated openings.
        buttonResume.OnButtonClick -= ButtonResume_OnButtonClick;
        buttonStartNew.OnButtonClick -= ButtonStartNew_OnButtonClick;
        base.gameObject.SetActive(false);

        base.Hide(isInHistory);
    }

    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        // Back from the main player closes the dialog. Every other button, and any input from
        // other players, goes to the base handling.
        if (playerIndex == mainPlayerIndex)
        {
            switch (btn)
            {
                case MenuInputButton.Back:
                    GameModeHandler.ActiveMenuController.PreviousView();
                    break;
                default:
                    base.HandleButtonPress(playerIndex, btn);
                    break;
            }
        } else
            base.HandleButtonPress(playerIndex, btn);
    }
}
