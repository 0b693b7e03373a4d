using UnityEngine;

public static class GameObjectExtensions
{
	/// <summary>
	/// Puts the object and all of its children, at any depth, on the given layer.
	/// </summary>
	public static void SetLayerRecursively(this GameObject gameObject, int layer)
	{
		if (gameObject == null)
		{
			return;
		}

		gameObject.layer = layer;
		Transform transform = gameObject.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			SetLayerRecursively(transform.GetChild(i).gameObject, layer);
		}
	}
}
