using System.Collections.Generic;

namespace SwampLib
{
    /// <summary>
    /// Pool of reusable items made up front. Get hands out a free item (growing the pool when none is
    /// free), Return frees one, Clear frees them all; enumerating the pool or its ActiveNodes visits
    /// the items handed out, in the order they were handed out.
    /// </summary>
    public class Pool<T> : IEnumerable<T> where T : new()
    {
        private Stack<Node> m_FreeNodes;
        private List<Node> m_ActiveNodes;

        public Pool(int capacity)
        {
            m_FreeNodes = new Stack<Node>(capacity);
            m_ActiveNodes = new List<Node>(capacity);
            for (int index = 0; index < capacity; ++index)
            {
                m_FreeNodes.Push(new Node(new T()));
            }
        }

        public PoolItem Get()
        {
            Node node = m_FreeNodes.Count > 0 ? m_FreeNodes.Pop() : new Node(new T());
            m_ActiveNodes.Add(node);
            return node;
        }

        public void Return(T item)
        {
            for (int index = 0; index < m_ActiveNodes.Count; ++index)
            {
                if (ReferenceEquals(m_ActiveNodes[index].Item, item))
                {
                    m_FreeNodes.Push(m_ActiveNodes[index]);
                    m_ActiveNodes.RemoveAt(index);
                    return;
                }
            }
        }

        public void Clear()
        {
            foreach (Node node in m_ActiveNodes)
            {
                m_FreeNodes.Push(node);
            }
            m_ActiveNodes.Clear();
        }

        public IEnumerable<Node> ActiveNodes
        {
            get { return m_ActiveNodes; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (Node node in m_ActiveNodes)
            {
                yield return node.Item;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class PoolItem
        {
            public T Item;
        }

        public class Node : PoolItem
        {
            public Node(T item)
            {
                Item = item;
            }
        }
    }
}
