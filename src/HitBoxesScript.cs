using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fighter's hitboxes, one or more per body part, where attacks land, and the hurtboxes of its
/// current attack (activeHurtBoxes). Boxes are circles in the XY plane; a hurtbox touches a hitbox
/// when their centres are no farther apart than the sum of their radii. Hidden hitboxes (invincible
/// body parts) still collide, and the collision reports them as hidden.
/// </summary>
public class HitBoxesScript : MonoBehaviour
{
	public HitBox[] hitBoxes = new HitBox[0];

	/// <summary>
	/// The hurtboxes of the attack in progress, published by the controller each input frame.
	/// </summary>
	[NonSerialized]
	public List<HurtBoxInstance> activeHurtBoxes = new List<HurtBoxInstance>();

	/// <summary>
	/// Raised when all hitboxes are hidden (true) or shown again (false).
	/// </summary>
	public event Action<bool> OnHitboxesToggled;

	private BrawlerCharacter _character;
	private bool _allHidden;
	private readonly HashSet<BodyPart> _hiddenParts = new HashSet<BodyPart>();
	private readonly List<HitBoxDrawerHelper> _hurtBoxDrawers = new List<HitBoxDrawerHelper>();

	public void Initialize(BrawlerCharacter character)
	{
		_character = character;
		_allHidden = false;
		_hiddenParts.Clear();
		activeHurtBoxes = new List<HurtBoxInstance>();
	}

	/// <summary>
	/// The first hitbox of the body part, or null when it has none.
	/// </summary>
	public HitBox GetHitbox(BodyPart bodyPart)
	{
		for (int i = 0; i < hitBoxes.Length; i++)
		{
			if (hitBoxes[i] != null && hitBoxes[i].bodyPart == bodyPart)
			{
				return hitBoxes[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The bone of the body part; the fighter's own transform when no hitbox names it.
	/// </summary>
	public Transform GetBodyPartTransform(BodyPart bodyPart)
	{
		HitBox hitBox = GetHitbox(bodyPart);
		return hitBox != null && hitBox.position != null ? hitBox.position : transform;
	}

	public Vector3 GetBodyPartPosition(BodyPart bodyPart)
	{
		HitBox hitBox = GetHitbox(bodyPart);
		return hitBox != null ? hitBox.GetPosition() : transform.position;
	}

	public void HideHitBoxes(bool hide)
	{
		_allHidden = hide;
		OnHitboxesToggled.InvokeSafe(hide);
	}

	public void HideHitBoxes(BodyPart[] bodyParts, bool hide)
	{
		for (int i = 0; i < bodyParts.Length; i++)
		{
			if (hide)
			{
				_hiddenParts.Add(bodyParts[i]);
			}
			else
			{
				_hiddenParts.Remove(bodyParts[i]);
			}
		}
	}

	public bool IsBodyPartHidden(BodyPart bodyPart)
	{
		return _allHidden || _hiddenParts.Contains(bodyPart);
	}

	/// <summary>
	/// Tests the attacker's hurtboxes against this fighter's opponent's hitboxes.
	/// </summary>
	public MoveCollisionInfo TestCollision(List<HurtBoxInstance> hurtBoxes, BrawlerCharacter opponent, HitConfirmType confirmType)
	{
		HitBoxesScript opponentHitBoxes = opponent.HitBoxesScript;
		MoveCollisionInfo collisionInfo = TestCollision(opponentHitBoxes.hitBoxes, hurtBoxes, confirmType);
		if (collisionInfo != null)
		{
			collisionInfo.hitBoxHidden = opponentHitBoxes.IsBodyPartHidden(collisionInfo.hitBoxBodyPart);
		}
		return collisionInfo;
	}

	/// <summary>
	/// The first touch between a hurtbox and a hitbox that can be hit (not noCollider), in the order
	/// of the lists, or null. The contact point lies between the two centres, on the hitbox's edge.
	/// </summary>
	public static MoveCollisionInfo TestCollision(HitBox[] hitBoxes, List<HurtBoxInstance> hurtBoxes, HitConfirmType confirmType)
	{
		if (hitBoxes == null || hurtBoxes == null)
		{
			return null;
		}

		for (int i = 0, iMax = hurtBoxes.Count; i < iMax; i++)
		{
			HurtBoxInstance hurtBox = hurtBoxes[i];
			if (hurtBox == null || hurtBox.HurtBox == null)
			{
				continue;
			}

			Vector2 hurtPosition = hurtBox.Position;
			float hurtRadius = hurtBox.HurtBox.radius;

			for (int j = 0; j < hitBoxes.Length; j++)
			{
				HitBox hitBox = hitBoxes[j];
				if (hitBox == null || hitBox.collisionType == CollisionType.noCollider)
				{
					continue;
				}

				Vector3 hitPosition = hitBox.GetPosition();
				float reach = hurtRadius + hitBox.radius;
				Vector2 delta = hurtPosition - (Vector2)hitPosition;
				if (delta.sqrMagnitude <= reach * reach)
				{
					float edge = reach > 0 ? hitBox.radius / reach : 0.5f;
					return new MoveCollisionInfo
					{
						position = hitPosition + (Vector3)(delta * edge),
						hurtBoxPosition = hurtBox.Position,
						hitBoxPosition = hitPosition,
						hitBoxBodyPart = hitBox.bodyPart,
						hitBoxHidden = false
					};
				}
			}
		}

		return null;
	}

	#region Debug drawing

	public static void UpdateHitBoxDrawer(HitBox hitBox)
	{
		if (hitBox == null || !hitBox.Drawer)
		{
			return;
		}

		Transform drawer = hitBox.Drawer.transform;
		drawer.gameObject.SetActive(hitBox.collisionType != CollisionType.noCollider);
		drawer.position = hitBox.GetPosition();
		drawer.localScale = Vector3.one * hitBox.radius * 2f;
		hitBox.Drawer.SetColor(0);
	}

	public static void UpdateHurtBoxDrawer(HurtBoxInstance hurtBox, HitBoxDrawerHelper drawer, bool active)
	{
		if (!drawer || hurtBox == null || hurtBox.HurtBox == null)
		{
			return;
		}

		drawer.gameObject.SetActive(active);
		drawer.transform.position = hurtBox.Position;
		drawer.transform.localScale = Vector3.one * hurtBox.HurtBox.radius * 2f;
		drawer.SetColor(1);
	}

	void LateUpdate()
	{
		if (_character == null || ManagerBase<HitBoxDrawerManager>.Instance == null)
		{
			return;
		}

		HitBoxDrawerManager manager = ManagerBase<HitBoxDrawerManager>.Instance;
		bool show = manager.ShowHitBoxes;
		bool showAttack = manager.ShowHurtBoxes;
		// The level's hitbox camera is on while either kind of box is drawn.
		if (manager.Initialized != (show || showAttack))
		{
			manager.DoInitialize();
		}
		for (int i = 0; i < hitBoxes.Length; i++)
		{
			HitBox hitBox = hitBoxes[i];
			if (hitBox == null)
			{
				continue;
			}

			if (show)
			{
				if (!hitBox.Drawer)
				{
					hitBox.Drawer = ManagerBase<HitBoxDrawerManager>.Instance.InstantiateHitBoxDrawer(false);
				}
				UpdateHitBoxDrawer(hitBox);
			}
			else if (hitBox.Drawer)
			{
				Destroy(hitBox.Drawer.gameObject);
				hitBox.Drawer = null;
			}
		}

		// The current attack's boxes; drawers past them are hidden until a larger attack.
		for (int i = 0; showAttack && i < activeHurtBoxes.Count; i++)
		{
			if (i == _hurtBoxDrawers.Count)
			{
				_hurtBoxDrawers.Add(manager.InstantiateHitBoxDrawer(true));
			}
			UpdateHurtBoxDrawer(activeHurtBoxes[i], _hurtBoxDrawers[i], true);
		}
		for (int i = showAttack ? activeHurtBoxes.Count : 0; i < _hurtBoxDrawers.Count; i++)
		{
			_hurtBoxDrawers[i].gameObject.SetActive(false);
		}
	}

	#endregion
}
