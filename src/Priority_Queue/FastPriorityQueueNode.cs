namespace Priority_Queue {
	/// <summary>
	/// Base type for items a priority queue orders by the priority field.
	/// </summary>
	public class FastPriorityQueueNode {
		/// <summary>
		/// The Priority to attach to this node.
		/// </summary>
		public float priority;

		/// <summary>
		/// Represents the current position in the queue.
		/// </summary>
		public int queueIndex;
	}
}
