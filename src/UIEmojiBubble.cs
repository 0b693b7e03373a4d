/*
 * Shows an emoji texture in a bubble, optionally with a global sound, and hides the bubble 1.5
 * seconds after the most recent ShowEmoji call.
 */
using System.Collections;
using UnityEngine;

public class UIEmojiBubble : MonoBehaviour
{
    public UITexture textureEmoji;
    private Coroutine disableBubble;

    public void ShowEmoji(Texture emojiTexture, bool playSound = true)
    {
        if (playSound)
        {
            Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.miscOptions.soundShowEmoji);
        }
        textureEmoji.mainTexture = emojiTexture;
        gameObject.SetActive(true);

        // Cancelling the pending hide makes a repeated emoji restart the 1.5-second countdown.
        if (disableBubble != null)
        {
            StopCoroutine(disableBubble);
        }
        // If a parent is inactive, no timer starts and the bubble stays active until something
        // else hides it.
        if (gameObject.activeInHierarchy)
        {
            disableBubble = StartCoroutine(DisableBubbleCR());
        }
    }

    private IEnumerator DisableBubbleCR()
    {
        yield return new WaitForSeconds(1.5f);
        gameObject.SetActive(false);
    }

}
