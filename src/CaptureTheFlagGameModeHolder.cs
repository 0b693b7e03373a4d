/*
 * Serializable party-mode settings that add the belt gear handed to the flag.
 */
using System;
using UnityEngine;

[Serializable]
public class CaptureTheFlagGameModeHolder : PartyGameModeHolder
{
    public GameModeGear beltGear;
}
