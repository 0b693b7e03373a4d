/// <summary>
/// Sets whether an input is a horizontal axis, a vertical axis or a button.
/// </summary>
public enum InputType
{
	HorizontalAxis,
	VerticalAxis,
	Button
}
