/*
 * Shows a player name on either the plain label or the label inside the verified group, depending
 * on whether the account is verified, and shortens long names first unless shrinkNotNecessary is
 * set. SetColor tints both labels, so the color holds whichever one is showing.
 */
using UnityEngine;

public class NetworkPlayerIDLabel : MonoBehaviour
{
    public UILabel labelNameFull;
    public UILabel labelNameVerified;

    public GameObject verifiedGroup;

    public bool shrinkNotNecessary = false;

    const int MAX_CHARACTERS = 16;

    public void SetPlayerName(string playerName, bool isVerified = false)
    {
        string output = string.Empty;

        //maximum number of characters is 16 unless shrinking is not necessary
        if (!shrinkNotNecessary && playerName != null && playerName.Length > MAX_CHARACTERS)
        {
            // For example, a 20-character name becomes its first 16 characters plus "...", 19 in
            // all; a null name skips this branch and is passed on unchanged.
            output = playerName.Substring(0, MAX_CHARACTERS) + "...";
        }
        else
        {
            output = playerName;
        }

        if (isVerified)
        {
            labelNameFull.enabled = false;
            verifiedGroup.SetActive(true);
            labelNameVerified.text = output;
        }
        else
        {
            labelNameFull.enabled = true;
            verifiedGroup.SetActive(false);
            labelNameFull.text = output;
        }
    }

    public void SetColor(Color newColor)
    {
        labelNameFull.color = newColor;
        labelNameVerified.color = newColor;
    }
}
