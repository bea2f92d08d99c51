/*
 * Keeps nodes in a one-based binary min-heap in a fixed array, where a node's children sit at 2i
 * and 2i+1 and its parent at i/2. Each node records its own slot in QueueIndex, so Contains,
 * Remove and UpdatePriority find it without searching, and Swap keeps that index current as nodes
 * move. Ties in priority are broken by an insertion counter, so nodes of equal priority leave in
 * enqueue order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Qualara.Collections.PriorityQueue
{
    /// <summary>
    /// A node that a priority queue can hold: its priority, and where it stands in the queue.
    /// </summary>
    public class PriorityQueueNode
    {
        public double Priority { get; protected internal set; }
        /// <summary>
        /// Records enqueue order, which breaks ties between equal priorities.
        /// </summary>
        public long InsertionIndex { get; internal set; }
        /// <summary>
        /// Records the node's slot in the heap array; 0 means not in a queue, since slot 0 is never
        /// used.
        /// </summary>
        public int QueueIndex { get; internal set; }
    }

    /// <summary>
    /// A priority queue on a binary heap of fixed capacity: Dequeue gives the node of lowest
    /// priority, and of equal priorities the one enqueued first.
    /// </summary>
    public sealed class HeapPriorityQueue<T> : IPriorityQueue<T> where T : PriorityQueueNode
    {
        private readonly T[] nodes;
        private long insertions;

        public HeapPriorityQueue(int maxNodes)
        {
            // Allocates one extra slot because index 0 stays empty, which keeps the parent and
            // child arithmetic simple.
            nodes = new T[maxNodes + 1];
        }

        public int Count { get; private set; }
        public int MaxSize => nodes.Length - 1;
        public T First => Count == 0 ? null : nodes[1];

        public void Clear()
        {
            // Only the used slots are cleared. The nodes keep their old QueueIndex, and Contains
            // catches this by checking that the slot still holds the node.
            Array.Clear(nodes, 1, Count);
            Count = 0;
        }

        public bool Contains(T node)
        {
            // All three tests are needed: a stale index left by Clear, or a node from another
            // queue, can fall within Count while its slot holds a different node.
            return node.QueueIndex > 0 && node.QueueIndex <= Count && nodes[node.QueueIndex] == node;
        }

        public void Enqueue(T node, double priority)
        {
            // A full queue throws rather than growing.
            if (Count >= MaxSize)
                throw new InvalidOperationException("The queue is full");
            node.Priority = priority;
            node.InsertionIndex = insertions++;
            nodes[++Count] = node;
            node.QueueIndex = Count;
            Up(node);
        }

        public T Dequeue()
        {
            // The queue must not be empty, because nodes[1] is then null and Remove fails on it.
            var first = nodes[1];
            Remove(first);
            return first;
        }

        public void Remove(T node)
        {
            // A node that is not in this queue is ignored.
            if (!Contains(node))
                return;
            var index = node.QueueIndex;
            var last = nodes[Count];
            nodes[Count--] = null;
            node.QueueIndex = 0;
            if (last == node)
                return;
            // The last node fills the hole and may belong above or below it, so it is sifted both
            // ways; at most one of the two moves it.
            nodes[index] = last;
            last.QueueIndex = index;
            Up(last);
            Down(last);
        }

        public void UpdatePriority(T node, double priority)
        {
            // The node must already be in this queue. Sifting both ways covers both a raised and a
            // lowered priority.
            node.Priority = priority;
            Up(node);
            Down(node);
        }

        private bool Before(T a, T b)
        {
            // With equal priorities of 2.0 and insertion indexes 3 and 5, the node with 3 comes
            // first.
            return a.Priority < b.Priority || (a.Priority == b.Priority && a.InsertionIndex < b.InsertionIndex);
        }

        private void Swap(int i, int j)
        {
            var t = nodes[i];
            nodes[i] = nodes[j];
            nodes[j] = t;
            nodes[i].QueueIndex = i;
            nodes[j].QueueIndex = j;
        }

        private void Up(T node)
        {
            var i = node.QueueIndex;
            while (i > 1 && Before(nodes[i], nodes[i / 2]))
            {
                Swap(i, i / 2);
                i /= 2;
            }
        }

        private void Down(T node)
        {
            var i = node.QueueIndex;
            while (true)
            {
                var smallest = i;
                // Picks whichever child comes first, so after the swap the parent's new place
                // keeps both children after it.
                if (2 * i <= Count && Before(nodes[2 * i], nodes[smallest]))
                    smallest = 2 * i;
                if (2 * i + 1 <= Count && Before(nodes[2 * i + 1], nodes[smallest]))
                    smallest = 2 * i + 1;
                if (smallest == i)
                    return;
                Swap(i, smallest);
                i = smallest;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Yields nodes in array order, not priority order; only the first is known to be the
            // lowest.
            for (var i = 1; i <= Count; i++)
                yield return nodes[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
