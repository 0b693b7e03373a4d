public enum ProjectileMovementIncreaseType
{
	OnDiagonal,
	OnX,
	OnY
}
