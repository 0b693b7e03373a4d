/*
 * Holds settings for one practice CPU player and fills them from the live match.
 * InitializeWithGameplayValues looks up the player for the given index and marks it AI-controlled.
 * When that player is enabled and has a character, it copies the localized character name, the
 * current damage and the AI's DI setting into the fields; with no player or no character, the name
 * becomes "NONE". SaveDamageValue later passes maintainDamageValue to the player's controller as
 * its UseDebugDamage flag.
 */
using System;
using UnityEngine;

public class PracticeCPUSettings
{
    public string characterDisplayName = "NONE";
    public int playerIndex;
    public bool playerControlled;

    public PracticeAIBehavior behavior = PracticeAIBehavior.Stand;
    public bool displayDIlines = false;
    public bool resetPositionAfterCombo = false;
    public bool jumpOutOfHitStun = false;
    public bool autoReturnToStageWhenFalling = true;
    public PracticeDIStyle dIstyle = PracticeDIStyle.Normal;
    public PracticeDriftStyle DriftStyle = PracticeDriftStyle.Normal;
    public bool maintainDamageValue = false;
    public int currentDamageValue = 0;

    private Vector3 savedStartPosition = Vector3.zero;
    private Player currentPlayer;

    public Player CurrentPlayer { get { return currentPlayer; } }
    internal void InitializeWithGameplayValues(int cPUIndex)
    {
        playerIndex = cPUIndex;
        // GetPlayer may return null; both blocks below check for that before touching the player.
        currentPlayer = GameModeHandler.Instance.GetPlayer((PlayerIndex)cPUIndex);
        if (currentPlayer != null)
        {
            // Forcing AI control happens before anything else is read, so it applies even to a
            // disabled player or one with no character.
            currentPlayer.PlayerSetup.ControlledBy = CharacterControllerType.AI;
        }

        if (currentPlayer != null)
        {
            // A disabled player keeps whatever name was already set, since only the no-character
            // and no-player branches reset it to "NONE".
            if (currentPlayer.Enabled)
            {
                if (currentPlayer.controller.Character != null)
                {
                    characterDisplayName = Localization.Get(currentPlayer.PlayerSetup.Hero.displayName);

                    // Seeds the damage setting from the controller, so it starts at the fighter's
                    // actual damage.
                    currentDamageValue = currentPlayer.controller.Damage;

                    // Direct cast: the player's controller must be an AIController here, or an
                    // InvalidCastException is thrown.
                    AIController currentAi = (AIController)currentPlayer.controller;

                    // If the AI does not use DI at all, the style becomes None; otherwise each
                    // DIType maps to the style of the same name, except Survivor, which maps to
                    // Survival.
                    if (currentAi.Input.FuzzyAI.AIInfo.rulesGenerator.useDI)
                    {
                        switch (currentAi.Input.FuzzyAI.AIInfo.rulesGenerator.diType)
                        {
                            case DIType.Survivor:
                                dIstyle = PracticeDIStyle.Survival;
                                break;
                            case DIType.Combo:
                                dIstyle = PracticeDIStyle.Combo;
                                break;
                            case DIType.Normal:
                                dIstyle = PracticeDIStyle.Normal;
                                break;
                            case DIType.Random:
                                dIstyle = PracticeDIStyle.Random;
                                break;
                            case DIType.Up:
                                dIstyle = PracticeDIStyle.Up;
                                break;
                            case DIType.Down:
                                dIstyle = PracticeDIStyle.Down;
                                break;
                            case DIType.In:
                                dIstyle = PracticeDIStyle.In;
                                break;
                            case DIType.Out:
                                dIstyle = PracticeDIStyle.Out;
                                break;
                            // Any other DIType leaves dIstyle at its previous value, which is
                            // Normal for a new instance.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        dIstyle = PracticeDIStyle.None;
                    }
                }
                else
                {
                    characterDisplayName = "NONE";
                }
            }
        }
        else
        {
            characterDisplayName = "NONE";
        }
    }

    public enum PracticeAIBehavior
    {
        Stand,
        Run,
        Jump,
    }

    public enum PracticeDIStyle
    {
        None,
        Normal,
        Combo,
        Survival,
        Random,
        In,
        Out,
        Up,
        Down,
    }

    public enum PracticeDriftStyle
    {
        Normal,
        Random,
        Left,
        Right,
        Up,
        Down,
    }

    public void SaveStartPosition(UnityEngine.CharacterController characterController)
    {
    }

    /// <summary>
    /// Only the flag is handed over here, not currentDamageValue, and nothing happens without both
    /// a player and a controller.
    /// </summary>
    public void SaveDamageValue()
    {
        if (currentPlayer != null
            && currentPlayer.controller != null)
        {
            currentPlayer.controller.UseDebugDamage = maintainDamageValue;
        }
    }

}
