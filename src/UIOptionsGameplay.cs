/*
 * Serializable holder for the countdown, fight and game sounds that GameplayInfo stores as its
 * uiOptions.
 */
using System;

[Serializable]
public class UIOptionsGameplay
{
    public SoundEffect soundCountdown;
    public SoundEffect soundFight;
    public SoundEffect soundGame;
}
