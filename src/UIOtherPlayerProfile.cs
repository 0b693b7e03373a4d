/*
 * Fills the header of another player's profile with the name and verified flag, an avatar from a
 * store item, the elo with its league tier, and the mastery title. The defaults let a caller show
 * just a name while the full data loads. Zero elo and an empty title hide those elements, while
 * avatar id 0 leaves the current texture in place.
 */
using UnityEngine;

public class UIOtherPlayerProfile : MonoBehaviour
{
    public NetworkPlayerIDLabel labelName;
    public UITexture textureProfile;

    public UILabel labelElo;
    public UILabel labelTier;
    public UITexture textureTier;

    public UILabel labelMasteryTitle;

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public void UpdateProfile(string playerName, bool isVerified = false,
        int avatarItemId = 0, int elo = 0, string charMastery = null, string playerId = null)
    {
        labelName.SetPlayerName(playerName, isVerified);

        if (avatarItemId > 0)
        {
            // A null item passes the cast and is then skipped by the check, leaving the texture as
            // it was.
            var profileAvatarInfo = (StorePlayerAvatarIcon)Singleton<StoreManager>.Instance.GetItem(avatarItemId);
            if (profileAvatarInfo)
            {
                textureProfile.mainTexture = profileAvatarInfo.avatarTexture;
            }
        }

        // The tier elements are hidden first and shown again only when a league matches the elo.
        labelElo.gameObject.SetActive(false);
        labelTier.gameObject.SetActive(false);
        textureTier.gameObject.SetActive(false);

        if (elo > 0)
        {
            labelElo.gameObject.SetActive(true);
            labelElo.text = elo.ToString();

            LeagueInfo leagueInfo = EntryPoint.GLOBAL_CONFIG.serverOptions.GetLeague(elo);
            if (leagueInfo != null)
            {
                labelTier.gameObject.SetActive(true);
                labelTier.text = leagueInfo.GetSubleagueName(elo);

                textureTier.gameObject.SetActive(true);
                textureTier.mainTexture = leagueInfo.icon;
            }

        }

        // The title's parent object is toggled, so the whole title container hides when no title
        // is found.
        labelMasteryTitle.transform.parent.gameObject.SetActive(false);
        if (!string.IsNullOrEmpty(charMastery))
        {
            MasteryTitleBase targetMasteryTitle = Singleton<StoreManager>.Instance.GetMasteryTitle(null, charMastery, false);

            if (targetMasteryTitle != null)
            {
                labelMasteryTitle.transform.parent.gameObject.SetActive(true);
                labelMasteryTitle.text = Localization.Get(targetMasteryTitle.DisplayName);
            }
        }
    }
}
