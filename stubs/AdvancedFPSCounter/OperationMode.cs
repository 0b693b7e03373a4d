// Stands in for Advanced FPS Counter's OperationMode: off, counting without showing, or counting and showing.
namespace CodeStage.AdvancedFPSCounter
{
	public enum OperationMode
	{
		Disabled,
		Background,
		Normal
	}
}
