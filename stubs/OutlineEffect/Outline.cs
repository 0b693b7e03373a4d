// Stands in for cakeslice's Outline: marks a renderer to be outlined in one of the effect's colours.
using UnityEngine;

public class Outline : MonoBehaviour
{
	/// <summary>
	/// Which of OutlineEffect's line colours (0 to 2) this outline uses.
	/// </summary>
	public int color;
}
