using System.Collections.Generic;
using SwampLib;

/// <summary>
/// Fixed-size pool filled up front; Get hands out items in rotation and never tracks use, so an
/// item is handed out again after capacity further calls.
/// </summary>
public class CircularPool<T> : IEnumerable<T> where T : new() 
{	
	private Node[] m_Pool;
	private int m_NextNode;
	
	public CircularPool(int capacity)
	{
		// Initialise items in the pool
		m_Pool = new Node[capacity];
		for (int index = 0; index < capacity; ++index)
		{
			m_Pool[index] = new Node();
			m_Pool[index].m_PoolItem = new T();
		}
	    
	    // Next node to use
	    m_NextNode = 0;
	}

	/// <summary>
	/// Get the next item from the pool
	/// </summary>
    public T Get()
	{
        T returnItem = m_Pool[m_NextNode].m_PoolItem;

        // And work out which node should be used next
        m_NextNode++;
        // Wraps to the first node, so capacity zero would index out of range on the first Get.
        if (m_NextNode >= m_Pool.Length)
        {
            m_NextNode = 0;
        }

		return returnItem;
	}

	#region Iterator

	/// <summary>
	/// Returns iterator over the items of the pool
	/// </summary>
	/// <returns></returns>
	public IEnumerator<T> GetEnumerator()
	{
		// Yields every item in slot order, whether or not it has been handed out.
		foreach (Node node in m_Pool)
		{
            yield return node.m_PoolItem;
		}
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	#endregion

    public struct Node
    {
        public T m_PoolItem;
    }
}
