/*
 * Lets a player close the pause menu by pressing and releasing the pause button again, and copies
 * debug toggles from the menu into GameplayController.DEBUG flags.
 */
using Rewired;
using Steamworks;
using UnityEngine;

public class PauseMenuManager : MonoBehaviour {

    public UIPickCharacterType[] uiPickCharacterType;

	public UILabel labelGameSpeed;
	public UISlider sliderGameSpeed;

    public UIToggle toggleDrawHitBoxes;
	public UIToggle toggleDrawParticles;
    public UIToggle toggleDrawRaycasts;
    public UIToggle toggleDamageInfo;
    public UIToggle toggleComboInfo;

    private bool pauseDownInPauseMenu = false;
    private void Awake()
    {
    }

    private void Initialize()
    {
    }

    void Update()
    {
       // change to unpause with pause if someone input on pause menu and press pause again
       if(GameplayController.Instance.Paused && GameplayController.Instance.PausedAtFrame != Time.frameCount)
        {
            // Skipping the frame on which the game paused keeps the press that opened the menu
            // from being recorded, so only a fresh press followed by its release unpauses.
            foreach (var charController in GameplayController.Instance.CharacterControllers)
            {
                RewiredInputReference pauseKeyInputReference = charController.Input.GetInputReferenceByButton(InputButton.Pause);

                // The release is checked before the press, and pauseDownInPauseMenu is shared by
                // all characters, so one player's press and another's release also resume the
                // game.
                if (charController.Input.GetButtonUp_Real(pauseKeyInputReference) && pauseDownInPauseMenu)
                {
                    GameplayController.Instance.PauseGame(false, true);
                    pauseDownInPauseMenu = false;
                }

                if (charController.Input.GetButtonPressed_Real(pauseKeyInputReference))
                {
                    pauseDownInPauseMenu = true;
                }
            }
        }
    }

	/// <summary>
	/// Each toggle handler copies the toggle's current value into its matching debug flag.
	/// </summary>
	public void ToggleDrawRaycasts()
    {
        GameplayController.DEBUG.drawRayCasts = toggleDrawRaycasts.value;
    }

    public void ToggleDamageInfo()
    {
        GameplayController.DEBUG.showHitInfo = toggleDamageInfo.value;
    }

    public void ToggleComboInfo()
    {
        GameplayController.DEBUG.showComboCount = toggleComboInfo.value;
    }
}
