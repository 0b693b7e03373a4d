/*
 * Serializable party-mode settings adding a per-character lives count, default five.
 */
using System;

[Serializable]
public class PlagueGameModeHolder : PartyGameModeHolder
{
    public int characterLives = 5;
}
