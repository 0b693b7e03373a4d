/*
 * Lets the player assign a newly bought taunt emoji to the left, right or up slot. Setup must run
 * before Show, because Show reads the stored emoji's display name. Setup fills the center picture
 * and the three slot icons. The main player's d-pad picks a slot, and only the first pick after
 * Show counts. A pick equips the emoji locally and, when that succeeds, online, then plays a swap
 * animation and goes back a view. Hide invokes the callback given to Setup once and clears it.
 */
using System;
using System.Collections;
using UnityEngine;

public class ConfirmEquipEmoji : BaseMenuView
{
	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}

	public void Setup(StoreTauntEmoji newTauntEmoji, Action callback)
	{
		this._action = callback;
		this._newTauntEmoji = newTauntEmoji;
		if (newTauntEmoji == null)
		{
			Debug.LogError("newTauntEmoji was null");
		}
		// The error above is only logged, and execution continues to this line with the same
		// argument.
		this.textureCenterEmoji.mainTexture = newTauntEmoji.inGameEmojiTexture;
		// Each slot shows the store icon of the emoji currently equipped there, or no texture when
		// the slot is empty.
		StoreTauntEmoji equippedTauntEmoji = Singleton<StoreManager>.Instance.GetEquippedTauntEmoji(Singleton<MenuSelections>.Instance.MainPlayerProgress, StoreTauntEmoji.EmojiPosition.Left, true);
		if (equippedTauntEmoji != null)
		{
			this.textureEmojiL.mainTexture = equippedTauntEmoji.storeIcon;
		}
		else
		{
			this.textureEmojiL.mainTexture = null;
		}
		StoreTauntEmoji equippedTauntEmoji2 = Singleton<StoreManager>.Instance.GetEquippedTauntEmoji(Singleton<MenuSelections>.Instance.MainPlayerProgress, StoreTauntEmoji.EmojiPosition.Right, true);
		if (equippedTauntEmoji2 != null)
		{
			this.textureEmojiR.mainTexture = equippedTauntEmoji2.storeIcon;
		}
		else
		{
			this.textureEmojiR.mainTexture = null;
		}
		StoreTauntEmoji equippedTauntEmoji3 = Singleton<StoreManager>.Instance.GetEquippedTauntEmoji(Singleton<MenuSelections>.Instance.MainPlayerProgress, StoreTauntEmoji.EmojiPosition.Up, true);
		if (equippedTauntEmoji3 != null)
		{
			this.textureEmojiU.mainTexture = equippedTauntEmoji3.storeIcon;
			return;
		}
		this.textureEmojiU.mainTexture = null;
	}

	/// <summary>
	/// The callback is cleared after it runs, so it fires at most once per Setup even if Hide runs
	/// again.
	/// </summary>
	private void ExecuteActionDelayed()
	{
		EventHandlerExtensions.InvokeSafe(this._action);
		this._action = null;
	}

	public override void Show(bool fromHistory)
	{
		this.labelTitle.text = string.Format(Localization.Get("ASSIGN_X_TAUNT_EMOTE", true), Localization.Get(this._newTauntEmoji.displayName, true));
		this.hintPressL.gameObject.SetActive(true);
		this.hintPressU.gameObject.SetActive(true);
		this.hintPressR.gameObject.SetActive(true);
		// Reopened for each Show; the first Assign call closes it, so later d-pad presses are
		// ignored.
		this.canStillAssign = true;
		base.gameObject.SetActive(true);
		base.Show(fromHistory);
	}

	private void AssignToEmoteL()
	{
		if (this.canStillAssign)
		{
			this.canStillAssign = false;
			// The animation starts before the local equip result is known. The online equip
			// request is sent only when EquipStoreItemLocal returns true.
			base.StartCoroutine(this.AssignToEmoteL_CR());
			if (Singleton<StoreManager>.Instance.EquipStoreItemLocal(this._newTauntEmoji, StoreTauntEmoji.EmojiPosition.Left))
			{
				Singleton<OnlineHelper>.Instance.EquipStoreItem(this._newTauntEmoji, null, StoreTauntEmoji.EmojiPosition.Left);
			}
		}
	}

	private void AssignToEmoteR()
	{
		if (this.canStillAssign)
		{
			this.canStillAssign = false;
			base.StartCoroutine(this.AssignToEmoteR_CR());
			if (Singleton<StoreManager>.Instance.EquipStoreItemLocal(this._newTauntEmoji, StoreTauntEmoji.EmojiPosition.Right))
			{
				Singleton<OnlineHelper>.Instance.EquipStoreItem(this._newTauntEmoji, null, StoreTauntEmoji.EmojiPosition.Right);
			}
		}
	}

	private void AssignToEmoteU()
	{
		if (this.canStillAssign)
		{
			this.canStillAssign = false;
			base.StartCoroutine(this.AssignToEmoteU_CR());
			if (Singleton<StoreManager>.Instance.EquipStoreItemLocal(this._newTauntEmoji, StoreTauntEmoji.EmojiPosition.Up))
			{
				Singleton<OnlineHelper>.Instance.EquipStoreItem(this._newTauntEmoji, null, StoreTauntEmoji.EmojiPosition.Up);
			}
		}
	}

	/// <summary>
	/// Plays the center-to-left and fade-out animations and hides the other hints. After 0.5 s it
	/// swaps the slot icon to the new emoji and fades it in, and after another 0.5 s it goes back a
	/// view. WaitForSeconds uses scaled time, so the steps stall while Time.timeScale is zero.
	/// </summary>
	private IEnumerator AssignToEmoteL_CR()
	{
		this.animationCenterEmoji.Play("Button_Emote_Center_L");
		this.animationEmoteL.Play("Button_Emote_FadeOut");
		this.hintPressR.SetActive(false);
		this.hintPressU.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		this.textureEmojiL.mainTexture = this._newTauntEmoji.storeIcon;
		this.hintPressL.SetActive(false);
		this.animationEmoteL.Play("Button_Emote_FadeIn");
		yield return new WaitForSeconds(0.5f);
		GameModeHandler.ActiveMenuController.PreviousView();
		yield break;
	}

	/// <summary>
	/// Same sequence as the left slot, aimed at the right slot.
	/// </summary>
	private IEnumerator AssignToEmoteR_CR()
	{
		this.animationCenterEmoji.Play("Button_Emote_Center_R");
		this.animationEmoteR.Play("Button_Emote_FadeOut");
		this.hintPressL.SetActive(false);
		this.hintPressU.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		this.textureEmojiR.mainTexture = this._newTauntEmoji.storeIcon;
		this.hintPressR.SetActive(false);
		this.animationEmoteR.Play("Button_Emote_FadeIn");
		yield return new WaitForSeconds(0.5f);
		GameModeHandler.ActiveMenuController.PreviousView();
		yield break;
	}

	/// <summary>
	/// Same sequence as the left slot, aimed at the up slot.
	/// </summary>
	private IEnumerator AssignToEmoteU_CR()
	{
		this.animationCenterEmoji.Play("Button_Emote_Center_U");
		this.animationEmoteU.Play("Button_Emote_FadeOut");
		this.hintPressR.SetActive(false);
		this.hintPressL.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		this.textureEmojiU.mainTexture = this._newTauntEmoji.storeIcon;
		this.hintPressU.SetActive(false);
		this.animationEmoteU.Play("Button_Emote_FadeIn");
		yield return new WaitForSeconds(0.5f);
		GameModeHandler.ActiveMenuController.PreviousView();
		yield break;
	}

	public override void Hide(bool isInHistory)
	{
		base.gameObject.SetActive(false);
		base.Hide(isInHistory);
		// The callback runs after the view is hidden, whether or not a slot was assigned.
		this.ExecuteActionDelayed();
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		// Only the main player can assign or go back; input from other players goes to the base
		// handler.
		if (playerIndex == BaseMenuView.mainPlayerIndex)
		{
			switch (btn)
			{
			case MenuInputButton.Back:
				// Back leaves without equipping anything, yet Hide still runs the Setup callback.
				GameModeHandler.ActiveMenuController.PreviousView();
				return;
			case MenuInputButton.Dpad_Left:
				this.AssignToEmoteL();
				return;
			case MenuInputButton.Dpad_Right:
				this.AssignToEmoteR();
				return;
			case MenuInputButton.Dpad_Up:
				this.AssignToEmoteU();
				return;
			default:
				base.HandleButtonPress(playerIndex, btn);
				return;
			}
		}
		base.HandleButtonPress(playerIndex, btn);
	}

	public UILabel labelTitle;

	public Animation animationCenterEmoji;

	public Animation animationEmoteL;

	public Animation animationEmoteR;

	public Animation animationEmoteU;

	public UITexture textureCenterEmoji;

	public UITexture textureEmojiL;

	public UITexture textureEmojiR;

	public UITexture textureEmojiU;

	public GameObject hintPressL;

	public GameObject hintPressU;

	public GameObject hintPressR;

	private Action _action;

	private StoreTauntEmoji _newTauntEmoji;

	private bool canStillAssign;
}
