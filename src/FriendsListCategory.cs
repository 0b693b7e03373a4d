/*
 * Holds a name label and an info label for a friends list category entry.
 */
using UnityEngine;

public class FriendsListCategory : MonoBehaviour
{
	public UILabel labelName;
	public UILabel labelInfo;
}
