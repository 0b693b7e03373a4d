/// <summary>
/// The kinds of value a custom move parameter can hold, eight in all.
/// </summary>
public enum CustomMoveParameterType
{
	Int,
	Float,
	AnimationFrame,
	Boolean,
	BodyPartEnum,
	String,
	Object,
	SoundEffect
};
