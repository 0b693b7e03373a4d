/*
 * Base class for custom move logic. It implements ICustomMoveLogic with empty virtual hooks, so
 * subclasses override only the ones they need. The defaults allow entry and links, report no
 * custom projectile casting and cast nothing. Initialize stores the character in _character, which
 * the subclasses' hooks dereference, so it has to run before them.
 */
using System.Collections.Generic;

public abstract class SimpleCustomMoveLogic : ICustomMoveLogic
{
	protected BrawlerCharacter _character;

	public virtual void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
	}

	public virtual void UpdateEveryFrame(CurrentMoveInfo currentMove, bool inputFrame)
	{
	}

	public virtual void BeforeMoveUpdate(CurrentMoveInfo currentMove)
	{
	}

	public virtual ProjectileController CastProjectile(Projectile projectile, CurrentMoveInfo currentMove)
	{
		return null;
	}

	public virtual bool CustomEntryCondition(MoveInfo move)
	{
		return true;
	}

	public virtual bool CustomMoveLinkCondition(CurrentMoveInfo currentMove, FrameLink frameLink)
	{
		return true;
	}

	public virtual bool CustomProjectileCasting(MoveInfo move)
	{
		return false;
	}

	public virtual void Initialize(BrawlerCharacter bcc)
	{
		_character = bcc;
	}

	public virtual void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
	}

	public virtual void OnMoveHitConfirm(CurrentMoveInfo currentMove, Hit hit, BrawlerCharacter opponent, MoveCollisionInfo collisionInfo)
	{
	}

	public virtual void OnMoveStart(CurrentMoveInfo currentMove)
	{
	}

	public virtual void AddPrefabsToObjectPool(MoveInfo move, List<ObjectPool.PrefabAndCount> cache)
	{
	}

	public virtual void OnDrawGizmos()
	{
	}
}
