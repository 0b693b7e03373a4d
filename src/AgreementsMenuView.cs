/*
 * Shows a scrollable agreement text and turns menu input into scroll, accept and leave actions.
 * Show picks which input tips appear from shouldScrollToBottomToAccept, moves the slider back to
 * the top, re-arms acceptance and realigns the layout one frame later. Held up or down input
 * scrolls the view, while single presses handle leaving, accepting and opening the privacy policy
 * page. Accepting stores the EULA_SHOWN preference, saves the main player's prefs, starts online
 * services and reruns the main menu controller's initialization.
 */
using UnityEngine;
using System.Collections;
using Rewired;

public class AgreementsMenuView : BaseMenuView
{
	public UIWidget widgetAccept;
	public UITable tableTexts;

	/// <summary>
	/// When true, the accept tips and the Confirm and Toggle2 actions are enabled, and Back also
	/// resets player state; when false, only the back tip is shown.
	/// </summary>
	public bool shouldScrollToBottomToAccept = true;

	public UISlider scrollViewSlider;
	public UIScrollView scrollView;
    /// <summary>
    /// Scroll amount per second of held input, scaled by Time.deltaTime; at 60 fps the default 2
    /// gives about 0.033 per frame.
    /// </summary>
    public float scrollDelta =2f;

	public GameObject[] inputTipsToAccept;
	public GameObject inputTipBack;

	/// <summary>
	/// Guards Confirm so that one acceptance runs its save and start-up sequence only once until
	/// Show or the slider re-arms it.
	/// </summary>
	bool canAcceptAgreement;

	protected override void Initialize()
	{
		base.Initialize();

		canAcceptAgreement = true;
		widgetAccept.alpha = 1f;
	}

	/// <summary>
	/// Waits one frame so the table and input tips are repositioned after the activations made in
	/// Show have taken effect.
	/// </summary>
	IEnumerator RealignCR()
	{
		yield return null;

		tableTexts.Reposition();
		uiInputTips.Reposition();
	}

	public override void Show(bool fromHistory)
	{	
		// The accept tips and the back tip are mutually exclusive, both driven by the same flag.
		for (int i = 0; i < inputTipsToAccept.Length; i++)
			inputTipsToAccept[i].SetActive(shouldScrollToBottomToAccept);
		inputTipBack.SetActive(!shouldScrollToBottomToAccept);

		// The object must be active before StartCoroutine below, because Unity cannot start a
		// coroutine on an inactive GameObject.
		gameObject.SetActive(true);
		base.Show(fromHistory);

		// Zero puts the slider at its starting end, so each opening starts from the top of the
		// text.
		scrollViewSlider.value = 0f;

        canAcceptAgreement = true;
        widgetAccept.alpha = 1f;

        StartCoroutine(RealignCR());
	}

	public override void Hide(bool isInHistory)
	{
		base.Hide(isInHistory);
		gameObject.SetActive(false);
	}

	public override bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	/// <summary>
	/// Re-arms acceptance once the slider passes 97% of its range, for example a value of 0.98.
	/// </summary>
	public void ScrollSliderValueChanged()
	{
		if (scrollViewSlider.value > 0.97f)
		{
			canAcceptAgreement = true;
			widgetAccept.alpha = 1f;
		}
	}

    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        if (playerIndex == mainPlayerIndex)
        {
            switch (btn)
            {
                case MenuInputButton.Back:
                    {
                       // Leaving without accepting resets state: the console interface when
                       // multiple accounts are supported, otherwise every player setup.
                       if (shouldScrollToBottomToAccept)
                        {
                            if (MenuSelections.Instance.MultiAccountSupport)
                                ConsoleHelper.Instance.ConsoleInterface.Reset();
                            else
                                EntryPoint.Instance.ResetAllPlayerSetups(false, false);
                            
                            
                        }
                       
                        // Runs whether or not the agreement needs accepting, so Back always
                        // returns to the previous view.
                        MainMenuController.Instance.PreviousView();
                        break;
                    }
                case MenuInputButton.Confirm:
                    {
                        if (shouldScrollToBottomToAccept && canAcceptAgreement)
                        {
                            // Cleared before the save and start-up calls so that a repeated
                            // Confirm cannot run them a second time.
                            canAcceptAgreement = false;

                            MenuSelections.Instance.MainPrefs.SetInt("EULA_SHOWN", 1);
                            MenuSelections.Instance.MainPlayerSetup.platformData.SavePrefs(true, null);
                            OnlineHelper.Instance.StartOnline();

                            // Started on the main menu controller rather than on this view, so the
                            // coroutine keeps running if this view is hidden and deactivated.
                            MainMenuController.Instance.StartCoroutine(MainMenuController.Instance.Initialize());
                        }
                        break;
                    }
                case MenuInputButton.Toggle2:
                    {
                        if (shouldScrollToBottomToAccept)
                            MainMenuController.Instance.OpenPage(MainMenuController.Instance.agreementPrivacyPolicy);
                        break;
                    }
                default:
                    // Buttons this view doesn't handle, and every button from players other than
                    // the main one, go to the base view.
                    base.HandleButtonPress(playerIndex, btn);
                    break;
            }
        }
        else
        {
            base.HandleButtonPress(playerIndex, btn);
        }
    }

    /// <summary>
    /// Called for held buttons; down-type buttons scroll with a negative amount and up-type buttons
    /// with a positive one.
    /// </summary>
    public override void HandleButton(int playerIndex, MenuInputButton btn)
    {
        if (playerIndex == mainPlayerIndex)
        {
            switch (btn)
            {
                case MenuInputButton.Dpad_Down:
                case MenuInputButton.DownAlt:
				case MenuInputButton.Down:
					if (scrollView)
                    {
						scrollView.Scroll (-Time.deltaTime * scrollDelta);
                    }
                    break;
                case MenuInputButton.Dpad_Up:
                case MenuInputButton.UpAlt:
				case MenuInputButton.Up:
					{
						if (scrollView)
						{
							scrollView.Scroll (Time.deltaTime * scrollDelta);				 
						}
					}
                    break;
                default:
					base.HandleButton(playerIndex, btn);
                    break;
            }
        }
        else
        {
            base.HandleButton(playerIndex, btn);
        }
    }
}
