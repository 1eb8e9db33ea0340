/*
 * Keeps a list of inventory items and converts it to and from a plain array of item types. The
 * list is a public field that XML serialization writes under the name m_Items.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

public class Inventory
{
	public Inventory()
	{
		m_Items = new List<InventoryItem>();
	}

	public void AddItem(InventoryItemType type)
	{
		m_Items.Add(new InventoryItem(type));
	}

	public void RemoveItem(InventoryItem item)
	{
		m_Items.Remove(item);
	}

	public List<InventoryItem> GetItems()
	{
		// Returns the live list, so any change the caller makes alters the inventory itself.
		return m_Items;
	}

	public int GetNumberOfItem(InventoryItemType type)
	{
		int count = 0;
		foreach (InventoryItem item in m_Items)
		{
			if (item.GetItemType() == type)
			{
				count++;
			}
		}

		return count;
	}

	public void ToItemTypeArray(ref InventoryItemType[] type_array)
	{
		type_array = new InventoryItemType[m_Items.Count];
		for (int i = 0; i < m_Items.Count; i++)
		{
			type_array[i] = m_Items[i].GetItemType();
		}
	}

	public void FromItemTypeArray(ref InventoryItemType[] type_array)
	{
		// Existing items are discarded first, so loading replaces the contents rather than merging
		// them. One new item is built for each type entry.
		m_Items.Clear();
		for (int i = 0; i < type_array.Length; i++)
		{
			AddItem(type_array[i]);
		}
	}

	[XmlArray("m_Items")]
	public List<InventoryItem> m_Items;
}
