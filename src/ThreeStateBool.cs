public enum ThreeStateBool
{
	DontCare = 0,
	No,
	Yes
}
