public enum NodeStatus
{
	Open,
	Closed
}
