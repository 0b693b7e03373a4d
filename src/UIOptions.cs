/*
 * Serializable UI references: menu sounds, error texture, per-platform fonts, soundtrack lists,
 * character-select effects, sounds and delays, arcade sounds, mode icons, and player and team
 * colors with lookups that fall back to black.
 */
using System;
using UnityEngine;

[Serializable]
public class UIOptions
{
    public SoundEffect buttonSelect;
    public SoundEffect buttonClick;
    public SoundEffect goBack;
    public SoundEffect matchFound;
    public SoundEffect secondsTick;
    public SoundEffect secondsTickHeavy;
    public SoundEffect itemUnlockedSound;

    public Texture2D textureError;
    public FontsPerPlatformHolder fontsPerPlatform;

    public Soundtrack[] mainMenu_Soundtracks;
    public Soundtrack[] characterSelect_Soundtracks;

    public CharacterSpawnEffect characterSelect_CharacterSpawnEffect;
    public CharacterSpawnEffect characterSelect_CharacterLoadingEffect;
    public float characterSelect_CharacterSpawnEffectDelay;
    public SoundEffect characterSelect_CharacterSpawnSound;
    public float characterSelect_CharacterSpawnDelay;
    public FxActivator characterSelect_PlayerReadyEffect;
    public SoundEffect characterSelect_PlayerReadySound;
    public SoundEffect characterSelect_OptionSwipeSound;
    public Texture2D characterSelect_NoGearTexture;

    public SoundEffect arcade_TowerDescendSound;
    public SoundEffect arcade_ShowOpponentsSound;
    public SoundEffect arcade_OpponentsDefeatedSound;

    public Texture2D secretMoveIcon;
    public Texture2D suddenDeathIcon;
    public Texture2D goldenBeltIcon;
    public Texture2D plagueIcon;
    public Texture2D detonationZoneIcon;
    public Texture2D coinCollectIcon;

    /// <summary>
    /// By default there are four player slots and two team slots, and each holds the default Color,
    /// with all components zero, until it is set.
    /// </summary>
    public Color[] playerColors = new Color[4];
    public Color[] teamColors = new Color[2];

    /// <summary>
    /// Returns the slot's color when the index is below the array length, and opaque black
    /// otherwise; for example, index 4 with the default four slots returns black.
    /// </summary>
    public Color GetPlayerColor(int playerIndex)
    {
        if (playerIndex < this.playerColors.Length)
        {
            return this.playerColors[playerIndex];
        }

        return Color.black;
    }

    /// <summary>
    /// Team indices use the same fallback, so with two slots any index of 2 or more returns black.
    /// </summary>
    public Color GetTeamColor(int teamIndex)
    {
        if (teamIndex < this.teamColors.Length)
        {
            return this.teamColors[teamIndex];
        }

        return Color.black;
    }
}
