/*
 * Queues notifications and shows them one at a time with a slide animation whose playback is
 * driven by hand. ShowNotification only enqueues. Update dequeues the next message once the
 * previous one's timer, equal to the clip length, has run out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UINotificationSliding : MonoBehaviour
{
    private struct MsgStruct
    {
        public string title;
        public string content;
        public Texture2D textureToShow;
    }

    public GameObject uiParent;
    public UITexture textureIcon;
    public Animation animationSlide;
    public UILabel labelTitle;
    public UILabel labelContent;

    private bool _isVisible;
    private bool ShowingMessages = false;
    private float showAnimationLength = 0f;
    private float showTimer = 0f;
    private Queue<MsgStruct> messages;

    private void Awake()
    {
        showAnimationLength = animationSlide.clip.length;
        messages = new Queue<MsgStruct>();
    }

    public void ShowNotification(string ptitle, string pcontent, Texture2D piconTexture = null)
    {
        messages.Enqueue(new MsgStruct { title = ptitle, content = pcontent , textureToShow = piconTexture});
    }

    void ShowMSG(MsgStruct msg)
    {
        labelTitle.text = msg.title;
        labelContent.text = msg.content;
        textureIcon.mainTexture = msg.textureToShow;
        uiParent.SetActive(true);
        animationSlide.Play("Notification_Slide_Right");
        showTimer = showAnimationLength;
    }

    void Update()
    {
        // A new message is taken only after the current one has played its full clip length.
        if(showTimer <= 0f)
        {
            if (messages.Count > 0)
            {
                MsgStruct msg = messages.Dequeue();
                ShowMSG(msg);
                showTimer = showAnimationLength;
            }
        }
        else
        {
            // Unscaled time keeps the slide moving while the time scale is zero. For example, with
            // a 3 s clip, 1 s after showing the clip is sampled at 1 s.
            showTimer -= Time.unscaledDeltaTime;
            animationSlide["Notification_Slide_Right"].time = showAnimationLength - showTimer;
            animationSlide.Sample();
        }

    }
}
