/*
 * Shows a Steam friend's large avatar in the UITexture on the same object, fetched in Awake. When
 * Steam already has the image it is applied at once. Otherwise an AvatarImageLoaded_t callback is
 * registered, and OnDestroy unregisters it.
 */
using UnityEngine;

using Steamworks;

[RequireComponent (typeof(UITexture))]
public class UIFriendAvatar : MonoBehaviour {
    private UITexture _texture;
    private CSteamID _friendId;
    private Callback<AvatarImageLoaded_t> _avatarImageLoadedCallback;

    private void Awake() {
        this._texture = this.GetComponent<UITexture>();
    }

    private void OnDestroy() {
        OnDestroySteam();
    }

    private void OnDestroySteam() {
        if(this._avatarImageLoadedCallback != null) {
            _avatarImageLoadedCallback.Unregister();
        }
    }

    public void LoadSteamAvatar(CSteamID friendId) {
        this._friendId = friendId;
        if(this._friendId.IsValid()) {
            int avatarInt = SteamFriends.GetLargeFriendAvatar(friendId);
            // Negative handles are treated as not loaded yet and left to the callback.
            if (avatarInt >= 0) {
                _texture.mainTexture = Singleton<OnlineHelper>.Instance.GetSteamImage(avatarInt);
            }
            else {
                _avatarImageLoadedCallback = Callback<AvatarImageLoaded_t>.Create(OnSteamAvatarImageLoaded);
            }
        }
    }

    private void OnSteamAvatarImageLoaded(AvatarImageLoaded_t response) {
        // The callback hears every avatar load, so results for other users or an invalid stored id
        // are ignored.
        if (this._friendId.IsValid() && response.m_steamID == this._friendId) {
            this._texture.mainTexture = Singleton<OnlineHelper>.Instance.GetSteamImage(response.m_iImage);
        }
    }
}
