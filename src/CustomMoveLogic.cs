/*
 * Abstract base for per-move behaviour hooks placed on a character object. Its virtual methods are
 * no-ops or permissive defaults: entry and link conditions return true and the projectile cast
 * returns null, so a subclass overrides only the stages it needs. Initialize must run before the
 * other hooks, because they all rely on the cached character reference. The string constants hold
 * move-logic type names so those classes can be looked up by name.
 */
using UnityEngine;

public abstract class CustomMoveLogic : MonoBehaviour, ICustomMoveLogic
{
	/// <summary>
	/// Each value comes from Type.ToString, which gives the full type name including any namespace,
	/// so renaming or moving a class changes its string.
	/// </summary>
	public static readonly string COMBO_BREAKER = typeof (ComboBreaker).ToString();
	public static readonly string ENTER_RAGE = typeof (EnterRage).ToString();
	public static readonly string WAVE_DASH = typeof (WaveDash).ToString();
	public static readonly string WAVE_LAND = typeof (WaveDashLand).ToString();
	public static readonly string LEDGE_GRAB = typeof (LedgeGrab).ToString();
	public static readonly string GRAB = typeof (Grab).ToString();
	public static readonly string FROG_BARREL_THROW = typeof (FrogBarrelThrow).ToString();
	public static readonly string FROG_BARREL_THROW_DOWN = typeof (FrogBarrelThrowDown).ToString();
	public static readonly string WHIP_GRABBER = typeof (WhipGrabber).ToString();

	[Header ("General")]
	protected BrawlerCharacter _character;

	//this method can act as both initialization and as a reset method.
	public virtual void Initialize (BrawlerCharacter bcc)
	{
		// The parameter is ignored and the character is fetched from this same game object, so the
		// component must sit beside a BrawlerCharacter.
		_character = GetComponent <BrawlerCharacter> ();
	}

	public virtual bool CustomEntryCondition (MoveInfo move)
	{
		return true;
	}

	public virtual ProjectileController CastProjectile (Projectile projectile, CurrentMoveInfo currentMove)
	{
		return null;
	}

	public virtual void OnMoveStart (CurrentMoveInfo currentMove)
	{
	}

	public virtual void BeforeMoveUpdate (CurrentMoveInfo currentMove)
	{
	}

	public virtual void AfterMoveUpdate (CurrentMoveInfo currentMove)
	{
	}

	public virtual void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove)
	{
	}

	public virtual bool CustomMoveLinkCondition (CurrentMoveInfo currentMove, FrameLink frameLink)
	{
		return true;
	}

	public virtual void OnMoveHitConfirm (CurrentMoveInfo currentMove, Hit hit, BrawlerCharacter opponent, MoveCollisionInfo collisionInfo)
	{
	}

	protected void SetGameObjectsActive (GameObject[] objects, bool value)
	{
		// A null array does nothing, and unassigned or destroyed entries are skipped by Unity's
		// object truth test, so partly filled inspector arrays do not throw.
		if (objects == null) {
			return;
		}

		for (int i = 0, l = objects.Length; i < l; i++) {
			GameObject o = objects[i];
			if (o) {
				o.SetActive (value);
			}
		}
	}

	public virtual void UpdateEveryFrame (CurrentMoveInfo currentMove, bool inputFrame)
	{
	}

	public virtual void AddPrefabsToObjectPool (MoveInfo move, System.Collections.Generic.List<ObjectPool.PrefabAndCount> cache)
	{
	}
}
