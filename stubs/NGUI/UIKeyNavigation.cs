// Stand-in for NGUI's UIKeyNavigation: here only its Constraint, which the game's own navigation uses.
using UnityEngine;

public class UIKeyNavigation : MonoBehaviour
{
	/// <summary>Which directions may leave an object: any, up/down only, left/right only, or only explicit targets.</summary>
	public enum Constraint
	{
		None,
		Vertical,
		Horizontal,
		Explicit,
	}
}
