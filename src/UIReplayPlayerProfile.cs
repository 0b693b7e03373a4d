/*
 * Fills one player's entry in a replay view. It first resets the icon, name and elo elements.
 * Then, only if the character id maps to a hero, it shows that hero's color variation icon, the
 * player name with the verified flag, and the elo with its league tier.
 */
using UnityEngine;

public class UIReplayPlayerProfile : MonoBehaviour
{
    public UITexture textureIcon;
    public NetworkPlayerIDLabel labelName;

    public UILabel labelElo;
    public UILabel labelTier;
    public UITexture textureTier;

    public void UpdateProfile(MatchReplayPlayer player)
    {
        // Everything is cleared first, so a reused entry shows nothing stale when the hero lookup
        // fails.
        textureIcon.mainTexture = null;

        labelName.SetPlayerName(string.Empty, false);

        labelElo.gameObject.SetActive(false);
        textureTier.gameObject.SetActive(false);
        labelTier.text = string.Empty;

        HeroInfo heroInfo = EntryPoint.GLOBAL_CONFIG.store.GetHeroInfo(player.characterId);
        if (heroInfo)
        {
            textureIcon.mainTexture = heroInfo.GetColorVariation(player.colorIndex).HUDTexture;

            labelName.SetPlayerName(player.playerName, player.isVerifiedOnlineAccount);

            // labelTier text is cleared above, so it stays empty when the new elo has no league.
            if (player.elo > 0)
            {
                labelElo.gameObject.SetActive(true);
                labelElo.text = player.elo.ToString();

                LeagueInfo leagueInfo = EntryPoint.GLOBAL_CONFIG.serverOptions.GetLeague(player.elo);
                if (leagueInfo != null)
                {
                    textureTier.gameObject.SetActive(true);
                    labelTier.text = leagueInfo.GetSubleagueName(player.elo);
                    textureTier.mainTexture = leagueInfo.icon;
                }
            }
        }
    }
}
