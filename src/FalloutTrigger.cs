/*
 * Caches the world bounds of a box collider and tests points or character colliders against them,
 * reporting a hit only while this trigger is active.
 */
using UnityEngine;

public class FalloutTrigger : MonoBehaviour
{
	public BoxCollider boxCollider;
	public bool topCollider;
	Bounds colliderBounds;


	void Awake()
	{
		colliderBounds = boxCollider.bounds;
	}

	internal bool TestCollision(Vector3 position, bool ignoreTop = false)
	{
		if(gameObject.activeInHierarchy)
		{
			if (ignoreTop && topCollider) {
				return false;
			}
			return colliderBounds.Contains(position);
		}
		return false;
	}
	/// <summary>
	/// The bounds are cached, so this must be called after the box moves or changes size.
	/// </summary>
	public void UpdateBounds()
	{
		colliderBounds = boxCollider.bounds;
	}

	public bool TestCharacterCollider(BrawlerCharacter bcc)
	{
		if (gameObject.activeInHierarchy) {

			// A top trigger catches a character only while it is stunned.
			if (topCollider) {
				if (bcc.Controller.StunTime > 0) {
					return colliderBounds.Intersects (bcc.characterCollider.bounds);
				} else {
					return false;
				}
			} else {
				return colliderBounds.Intersects(bcc.characterCollider.bounds);
			}
		}
		return false;
	}

}
