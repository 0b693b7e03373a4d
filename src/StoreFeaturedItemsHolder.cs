/*
 * Asset listing the candidate featured items for the small, medium and large store slots, plus
 * banner text and art for two piñatas.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu]
public class StoreFeaturedItemsHolder : ScriptableObject {
	
	public StoreFeaturedItem[] featuredItemsS;
	public StoreFeaturedItem[] featuredItemsM;
	public StoreFeaturedItem[] featuredItemsL;
	public FeaturedPinata pinataHeroes;
	public FeaturedPinata pinataVisuals;

	[System.Serializable]
	public class FeaturedPinata {
		public string localizedTitleKey;
		public string localizedDescriptionKey;
		public Texture texturePinataBanner;
	}
}
