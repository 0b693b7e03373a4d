/*
 * Asset for one featured store entry; StoreItem resolves storeItemId through StoreManager, and id
 * 0 gives null.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu]
public class StoreFeaturedItem : ScriptableObject {

	[LocalizedName]
	public string textLocalizationKey;
	public int storeItemId;
	public Texture2D storeTexture;
	

	public StoreItem StoreItem {
		get {
			if( storeItemId == 0 ) {
				return null;
			}

			return Singleton<StoreManager>.Instance.GetItem(storeItemId);
		}
	}

}
