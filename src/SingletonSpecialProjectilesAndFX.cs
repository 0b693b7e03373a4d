/// <summary>
/// Ids of the special projectiles and effects a fighter may have only one of at a time
/// (Projectile.singletonID); logs name an id through this enum, and ids without a member print
/// as their number.
/// </summary>
public enum SingletonSpecialProjectilesAndFX
{
	None = 0,
	/// <summary>
	/// The walrus's ice pillar: while one stands, the walrus gets no recovery.
	/// </summary>
	WalrusIcePillar = 4,
	/// <summary>
	/// The thrown hat: the hat on the head stays hidden while it flies.
	/// </summary>
	MexHat = 10
}
