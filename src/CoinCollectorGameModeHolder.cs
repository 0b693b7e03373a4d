/*
 * Serializable coin mode tuning: wave count, coin lifetime and speed, coins per wave, and how far
 * spawn points stay inside the level bounds.
 */
using System;
using UnityEngine;

[Serializable]
public class CoinCollectorGameModeHolder : PartyGameModeHolder
{
    public float CoinActivationTimeoutOnHit;

    public int WaveNumberTotal = 2;
    public float WaveLifeTimeSec = 30f;
    public float CoinSpeed = 1.2f;
    public int CoinsPerWave = 10;

    [Header("Placement regarding camera limits")]
    [Space(10f)]
    public float CameraBoundsOffsetX = 8;
    public float CameraBoundsOffsetY = 6;
}
