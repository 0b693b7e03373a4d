/*
 * A message dialog variant that keeps the message in its own field. Depending on a language flag,
 * it shows the message through a controller-aware font label using the main player's controller
 * type, or through a plain dynamic label. Setup calls OnEnable directly so the label refreshes
 * even when the object is already active.
 */
using Rewired;
using System;
using UnityEngine;

public class ModalDialogCustomContollerFonts : MessageModalDialog
{
	public FontChangerByControlsSingleLabel fontChangerByControlsSingleLabel;

	public FontChangerByControlsSingleLabel labelButtonsOnly;

	public UILabel labelDynamicFont;

	private string _message;

	/// <summary>
	/// Controller type passed to the font labels; replaced by the main player's type on every
	/// OnEnable.
	/// </summary>
	private ControllerFonts _mainPlayerFont = ControllerFonts.SwitchHandheld;

	private void OnEnable()
	{
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(mainPlayerIndex);
		if (playerSetup.RewiredControllerType != this._mainPlayerFont)
		{
			this._mainPlayerFont = playerSetup.RewiredControllerType;
		}
		this.UpdateLabel();
		// OnEnable, and so Setup, hides the buttons-only label, so ShowButtonsLabel has to be
		// called after Setup.
		this.labelButtonsOnly.gameObject.SetActive(false);
	}

	private void UpdateLabel()
	{
		if (EntryPoint.CurrentLanguageUsesUIFontsForControllerButtons)
		{
			this.fontChangerByControlsSingleLabel.gameObject.SetActive(true);
			this.labelDynamicFont.gameObject.SetActive(false);
			this.fontChangerByControlsSingleLabel.SetInputButton(this._message, this._mainPlayerFont);
		}
		else
		{
			this.fontChangerByControlsSingleLabel.gameObject.SetActive(false);
			this.labelDynamicFont.gameObject.SetActive(true);
			this.labelDynamicFont.text = this._message;
		}
	}


	public void ShowButtonsLabel(string buttonsText = "")
	{
		// The label appears only for non-empty text, and only in languages that do not draw
		// controller buttons through the UI fonts.
		if (buttonsText == string.Empty || EntryPoint.CurrentLanguageUsesUIFontsForControllerButtons)
		{
			this.labelButtonsOnly.gameObject.SetActive(false);
		}
		else
		{
			this.labelButtonsOnly.gameObject.SetActive(true);
			this.labelButtonsOnly.SetInputButton(buttonsText, this._mainPlayerFont);
		}
	}

	public override void Setup(string message, bool showButton, Action callback, bool withDelay)
	{
		this._message = message;
		this._showButton = showButton;
		this._action = callback;
		this._withDelay = withDelay;
		this.LabelButtonOk = Localization.Get("OK", true);
		this.OnEnable();
	}
}
