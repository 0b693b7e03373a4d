public enum ProjectileLifeTime
{
	ControlledByValue,
	ControlledByCollision,
	ControlledByForceCharge,
	ControlledByTimeAndForceCharge
}
