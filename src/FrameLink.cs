using System;

/// <summary>
/// A window of the current move's frames in which it may be cancelled into one of linkableMoves,
/// under the condition that linkType names.
/// </summary>
[Serializable]
public class FrameLink
{
	public LinkType linkType = LinkType.NoConditions;
	public bool onStrike;
	public bool onBlock;
	public bool onParry;
	/// <summary>
	/// Used by LinkType.DummyPointDistance: the grab point's distance to the victim.
	/// </summary>
	public float maxDistanceToDummy;

	/// <summary>
	/// Both ends inclusive.
	/// </summary>
	public int activeFramesBegins;
	public int activeFramesEnds;

	public bool ignoreInputs;
	public bool ignorePlayerConditions;
	public bool allowBuffer;
	/// <summary>
	/// In input ticks; used only with allowBuffer.
	/// </summary>
	public int customInputBuffer;
	public int nextMoveStartupFrame;

	public ForwardDataMode forwardDataMode;
	public MoveInfo[] linkableMoves = new MoveInfo[0];
}
