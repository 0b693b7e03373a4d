/*
 * Fills one arcade match slot with its opponents' portraits, or shows a placeholder icon instead
 * of the grid when the match is hidden.
 */
using UnityEngine;

public class UIArcadeMatch : MonoBehaviour
{
	public GameObject iconHiddenCharacter;
    public UIGrid gridOpponents;
	public UITexture[] texturesOpponent;

	public void Init(CharacterID[] characters, bool hidden = false, bool opponentsDead = false)
	{
		if (hidden)
		{
			iconHiddenCharacter.SetActive(true);
			gridOpponents.gameObject.SetActive(false);
			return;
		}

		iconHiddenCharacter.SetActive(false);
		gridOpponents.gameObject.SetActive(true);

		int currentIndex = 0;
		// currentIndex is kept after the loop so the second loop starts at the first unused slot.
		// With 2 characters and 4 textures, slots 0–1 are shown and 2–3 are hidden.
		for (currentIndex = 0; currentIndex < characters.Length; currentIndex++)
		{
			// Logs an error when the characters outnumber the texture slots.
			if (currentIndex == texturesOpponent.Length)
			{
				Debug.LogError("Too many opponents added for this match");
			}

			HeroInfo characterInfo = HeroInfo.GetHeroInfoByID(characters[currentIndex]);
			if (opponentsDead)
			{
				// Dead opponents use the first colour variation's dead texture, and living ones
				// use the store icon.
				texturesOpponent[currentIndex].mainTexture = characterInfo.colorVariations[0].deadTexture;
			}
			else
			{
				texturesOpponent[currentIndex].mainTexture = characterInfo.storeIcon;
			}
			// The texture's parent object is the one shown or hidden.
			texturesOpponent[currentIndex].transform.parent.gameObject.SetActive(true);
		}

		for (int i = currentIndex; i < texturesOpponent.Length; i++)
		{
			texturesOpponent[i].transform.parent.gameObject.SetActive(false);
		}

        //Stops the matchresults for the AI being cut off on the top
        gridOpponents.Reposition();
	}
}
