/*
 * Shows an animated voice-chat indicator while a player talks and hides the bubble 0.2 seconds
 * after talking stops. isTalking makes repeated Start or Stop calls do nothing.
 */
using System.Collections;
using UnityEngine;

public class UIVoiceChatBubble : MonoBehaviour
{
    public const string paramTalking = "Talking";
    public GameObject textureVoiceChat;
    public Animator animator;
    private Coroutine disableBubble;
    private bool isTalking;

    public void StartTalking()
    {
        if (!isTalking)
        {
            isTalking = true;
            gameObject.SetActive(true);
            textureVoiceChat.SetActive(true);
            animator.SetBool(paramTalking, true);
            // Cancels a pending hide, so talking again within 0.2 seconds keeps the bubble up.
            if (disableBubble != null)
            {
                StopCoroutine(disableBubble);
            }
        }
    }

    public void StopTalking()
    {
        if (isTalking)
        {
            isTalking = false;
            animator.SetBool(paramTalking, false);
            textureVoiceChat.SetActive(false);
            // If a parent is inactive, no hide timer starts and the bubble object stays active.
            if (gameObject.activeInHierarchy)
            {
                disableBubble = StartCoroutine(DisableBubbleCR());
            }
        }
    }

    private IEnumerator DisableBubbleCR()
    {
        yield return new WaitForSeconds(0.2f);
        gameObject.SetActive(false);
    }
}
