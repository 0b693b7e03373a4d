/*
 * Serializable holder for two emoji bubble effects and the sound played when an emoji shows.
 */
using System;

[Serializable]
public class MiscOptions
{
    public FxActivatorEmoji emojiBubbleFx;
    public FxActivatorEmoji pedestalEmojiBubbleFx;
    public SoundEffect soundShowEmoji;
}
