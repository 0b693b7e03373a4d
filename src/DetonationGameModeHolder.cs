/*
 * Adds bomb timing, respawn time, lives and hit-angle settings to the party mode asset.
 */
using UnityEngine;

public class DetonationGameModeHolder : PartyGameModeHolder
{
    public float BombTimer = 1.5f;
    public float BombRespwnMaxTimeSec = 3f;
    public int characterLives = 5;
    public float CustomHitAngleThreshold = 0.1f;
}
