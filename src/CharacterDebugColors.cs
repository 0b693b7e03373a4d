/*
 * A debug helper that tints a character when its stun or invincibility state changes, calling the
 * toggle methods on CharacterMaterialFX only on transitions. The three properties are assigned
 * from outside, and Update does nothing until ThisCharacterMaterialFX is set and the character has
 * a controller. When a stun ends, it logs the stun's length in gameplay frames minus the time
 * spent frozen.
 */
using UnityEngine;

public class CharacterDebugColors : MonoBehaviour
{
	public CharacterBehaviorState ThisCharacterBehaviourState { get; set; }

	public BrawlerCharacter ThisBrawlerCharacter { get; set; }

	public CharacterMaterialFX ThisCharacterMaterialFX { get; set; }

	public void Update()
	{
        // ThisBrawlerCharacter must already be set whenever ThisCharacterMaterialFX is, because it
        // is dereferenced here.
        if (ThisCharacterMaterialFX && this.ThisBrawlerCharacter.Controller != null)
        {
            if (this.toggleStunnedColor)
            {
                bool flag = ThisBrawlerCharacter.Controller.StunTime > 0f;
                bool flag2 = GameplayController.Instance.IsFrozen(this.ThisBrawlerCharacter, false);
                // The freeze start and end frames are recorded on each transition so they can be
                // subtracted from the stun length.
                if (flag2 != this._isFrozen)
                {
                    if (flag2)
                    {
                        this._freezeStartFrame = GameplayController.Instance.GameplayFrame;
                    }
                    else
                    {
                        this._freezeEndFrame = GameplayController.Instance.GameplayFrame;
                    }
                    this._isFrozen = flag2;
                }
                if (flag != this.previousStunnedState)
                {
                    if (flag)
                    {
                        this._stunStartFrame = GameplayController.Instance.GameplayFrame;
                    }
                    else
                    {
                        // Only the latest freeze window counts: a stun from frame 100 to 150 with
                        // a freeze from 110 to 120 logs 40 stunned frames and 10 freeze frames.
                        int num = this._freezeEndFrame - this._freezeStartFrame;
                        Debug.Log("Stunned frames: " + (GameplayController.Instance.GameplayFrame - this._stunStartFrame - num) + " Freeze frames: " + num);
                    }
                    this.previousStunnedState = flag;
                    this.ThisCharacterMaterialFX.ToggleDebugStunned(this.previousStunnedState);
                }
            }

            if (this.toggleInvincibleColor)
            {
                bool isInvincible = this.ThisBrawlerCharacter.BehaviourState.IsInvincible;
                // The tint is toggled only when the state flips, not on every frame.
                if (isInvincible != this.previousInvincibleState)
                {
                    this.previousInvincibleState = isInvincible;
                    this.ThisCharacterMaterialFX.ToggleDebugInvincible(this.previousInvincibleState);
                }
            }
        }
    }

	private bool previousStunnedState;

	private bool previousInvincibleState;

	private int _stunStartFrame;

	private bool _isFrozen;

	private int _freezeStartFrame;

	private int _freezeEndFrame;

	public bool toggleStunnedColor;

	public bool toggleInvincibleColor;
}
