/*
 * Positions a UI element over a 3D character's head and hosts the emoji and voice-chat bubbles
 * shown there. ShowEmoji and ShowVoiceChat activate it and bind the head and cameras on first use.
 * Update then reprojects the position every frame, and the element deactivates itself once both
 * bubbles are inactive.
 */
using UnityEngine;

public class UIEmojiFollow3DCharacter : MonoBehaviour
{
    public UIEmojiBubble bubbleEmoji;
    public UIVoiceChatBubble bubbleVoiceChat;
    public float offsetOnX, offsetOnY = 1f;

    Camera _gameCamera;
    Camera _uiCamera;
    Transform _targetCharacterHead;
    float _targetheight;
    Transform _xForm;
    bool initialized;
    Vector3? _lastPlayerPos = null;
    Vector3? _lastCameraPos = null;

    public Transform XForm
    {
        get
        {
            if (_xForm == null)
            {
                _xForm = transform;
            }
            return _xForm;
        }
    }

    /// <summary>
    /// Binds only on the first call. Later calls with a different head or other cameras are
    /// ignored.
    /// </summary>
    void Init(Transform targetCharacterHead, Camera charactersCamera, Camera uiCamera)
    {
        if (!initialized)
        {
            _xForm = transform;
            _gameCamera = charactersCamera;
            _uiCamera = uiCamera;
            _targetCharacterHead = targetCharacterHead;
            initialized = true;
        }
    }

    void Update()
    {
        DoUpdate();
    }

    public void DoUpdate()
    {
        // With both bubbles gone the follower disables itself, which also stops Update until one
        // of the Show methods reactivates it.
        if( !bubbleEmoji.gameObject.activeInHierarchy &&
            !bubbleVoiceChat.gameObject.activeInHierarchy )
        {
            _lastPlayerPos = _lastCameraPos = null;
            gameObject.SetActive(false);
            return;
        }

        UpdateUIPosition();
    }

    private void UpdateUIPosition()
    {
        // When the head is missing or inactive, the bubble keeps its last position.
        if (_targetCharacterHead != null && _targetCharacterHead.gameObject.activeInHierarchy)
        {
            // Offsets are in world units (Y defaults to 1). Depth is kept from the head before projecting.
            Vector3 worldPosition = new Vector3(_targetCharacterHead.position.x + offsetOnX, _targetCharacterHead.position.y + offsetOnY, _targetCharacterHead.position.z);

            // Projects the head point from the game camera's viewport into the UI camera's world
            // space, then into the parent's local space. z is zeroed so the element stays on the
            // UI plane.
            Vector3 ViewportPosition = _gameCamera.WorldToViewportPoint(worldPosition);

            Vector3 UIWorldPosition = _uiCamera.ViewportToWorldPoint(ViewportPosition);
            Vector3 UIPosition = XForm.parent.InverseTransformPoint(UIWorldPosition);
            UIPosition.z = 0.0f;
            XForm.localPosition = UIPosition;
        }
    }

    public void ShowEmoji(Texture emojiTexture, Transform targetCharacterHead, Camera charactersCamera, Camera uiCamera)
    {
        Init(targetCharacterHead, charactersCamera, uiCamera);
        gameObject.SetActive(true);
        bubbleEmoji.gameObject.SetActive(true);
        bubbleEmoji.ShowEmoji(emojiTexture);
    }

    public void ShowVoiceChat(bool active, Transform targetCharacterHead, Camera charactersCamera, Camera uiCamera)
    {
        Init(targetCharacterHead, charactersCamera, uiCamera);

        // Starting voice chat hides any emoji. Stopping it leaves this object active, and DoUpdate
        // deactivates it once the voice bubble has hidden itself.
        if (active)
        {
            gameObject.SetActive(true);
            bubbleVoiceChat.StartTalking();
            bubbleEmoji.gameObject.SetActive(false);
        }
        else
        {
            bubbleVoiceChat.StopTalking();
        }
    }
}
