public enum MoveAnimationType
{
	Animation,
	BlendTree1D
}
