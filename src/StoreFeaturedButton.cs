/*
 * Store featured button that carries either a store item or, for the piñata banner, a piñata type.
 */
using UnityEngine;

public class StoreFeaturedButton : UISelectableWidget {

	public UITexture buttonTexture;
	public UILabel labelItemName;
	[Header("Optional")]
	public UILabel labelItemDescription;
	
	public Pinata.PinataType2 pinataType { get; set; }
	public StoreItem StoreItem { get; set; }
}
