/*
 * Maps a pinata category to its store icon texture and its localized display name, both read from
 * the global configuration. Of the two parallel enums, only PinataType2 drives the lookups below.
 */
using UnityEngine;

public class Pinata : MonoBehaviour
{
    public enum PinataType
    {
        Heroes = 0,
        Visuals = 1,
        Taunts = 2
    }

    public enum PinataType2
    {
        Effects = 0,
        Visuals = 1,
        Taunts = 2
    }

    public static Texture IconTexture(PinataType2 pinataType)
    {
        switch (pinataType)
        {
            case (PinataType2.Effects):
                return EntryPoint.GLOBAL_CONFIG.store.textureLootPinataHeroes;
            case (PinataType2.Taunts):
                return EntryPoint.GLOBAL_CONFIG.store.textureLootPinataTaunts;
            // Visuals and any value outside the enum fall through to here; Effects is served by
            // the heroes texture field.
            default:
                return EntryPoint.GLOBAL_CONFIG.store.textureLootPinataVisuals;
        }
    }

    public static string DisplayName(PinataType2 pinataType)
    {
        switch (pinataType)
        {
            case (PinataType2.Effects):
                return Localization.Get("PINATA_EFFECTS", true);
            case (PinataType2.Taunts):
                return Localization.Get("PINATA_TAUNTS", true);
            default:
                return Localization.Get("PINATA_VISUALS", true);
        }
    }
}
