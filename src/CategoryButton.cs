using UnityEngine;

/// <summary>
/// A store category tab: shows how many of the category's items are unlocked, and a frame while
/// its category is the one listed.
/// </summary>
public class CategoryButton : UISelectableWidget
{
	public UILabel labelTotalUnlocks;
	public GameObject activeCategoryFrame;
}
