/*
 * Routes emoji and voice-chat requests to the follower at a player's index, forwarding the UI
 * camera. A request is dropped when the given characters camera is inactive or disabled.
 */
using UnityEngine;

public class UIEmojiManager : MonoBehaviour
{
    public Camera charactersCamera;
    public Camera uiCamera;
    public UIEmojiFollow3DCharacter[] uiEmojiFollow3DCharacter;

    /// <summary> Num Args = 4 </summary>
    public void ShowEmoji(Texture emojiTexture, Transform worldSpawnPoint, int playerIndex, Camera charactersCamera)
    {
        // The check uses the parameter, which shadows the field of the same name. playerIndex must
        // be within the uiEmojiFollow3DCharacter array.
        if (charactersCamera.gameObject.activeInHierarchy && charactersCamera.enabled)
        {
            uiEmojiFollow3DCharacter[playerIndex].ShowEmoji(emojiTexture, worldSpawnPoint, charactersCamera, uiCamera);
        }
    }

    public void ShowVoiceChat(bool active, Transform worldSpawnPoint, int playerIndex, Camera charactersCamera)
    {
        if (charactersCamera.gameObject.activeInHierarchy && charactersCamera.enabled)
        {
            uiEmojiFollow3DCharacter[playerIndex].ShowVoiceChat(active, worldSpawnPoint, charactersCamera, uiCamera);
        }
    }

    public void HideEmoji(int index)
    {
        uiEmojiFollow3DCharacter[index].bubbleEmoji.gameObject.SetActive(false);
    }
}
