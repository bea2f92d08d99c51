using System.Collections.Generic;

namespace Qualara.Collections.PriorityQueue
{
    /// <summary>
    ///   Priority Queue Interface
    /// </summary>
    /// <typeparam name="T">Type to be enqueued</typeparam>
    public interface IPriorityQueue<T> : IEnumerable<T>
        where T : PriorityQueueNode
    {
        /// <summary>
        /// Removes every node from the queue.
        /// O(n) (So, don't do this often!)
        /// </summary>
        void Clear();
        /// <summary>
        /// Returns whether the given node is in the queue.
        /// O(n)
        /// </summary>
        /// <param name="node">Node to test against.</param>
        /// <returns>True if the node is in the queue, False otherwise.</returns>
        bool Contains(T node);

        /// <summary>
        /// Removes a node from the queue. The node does not need to be the
        /// head of the queue.
        /// O(log n)
        /// </summary>
        /// <param name="node">The node to remove from the queue.</param>
        void Remove(T node);

        /// <summary>
        /// Change the priority of a node in the queue.
        /// O(log n)
        /// </summary>
        /// <param name="node">The node to change the priority of.</param>
        /// <param name="priority">The new priority.</param>
        void UpdatePriority(T node, double priority);

        /// <summary>
        /// Sets the node's starting priority; lower values come out first.
        /// </summary>
        void Enqueue(T node, double priority);

        /// <summary>
        /// Removes the head of the queue (node with minimum priority; ties are broken by order of insertion), and returns it or null if empty.
        /// O(log n)
        /// </summary>
        T Dequeue();

        /// <summary>
        /// Returns the head of the queue, without removing it (use Dequeue() for that), or null if empty.
        /// O(1)
        /// </summary>
        T First { get; }

        /// <summary>
        /// Returns the number of nodes in the queue.
        /// O(1)
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Returns the maximum number of items that can be enqueued at once in this queue. Once you reach this number, future enqueue attempts could throw an OverflowException.
        /// O(1)
        /// </summary>
        int MaxSize { get; }

    }
}
