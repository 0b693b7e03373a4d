// Stand-in for NGUI's UIPopupList: a list of items with optional data, one of which is the current value.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public List<object> itemData = new List<object>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] private string _selectedItem;
	private object _data;

	public string value
	{
		get { return _selectedItem; }
		set { Set(value, true); }
	}

	/// <summary>The data added with the current item, or null.</summary>
	public object data
	{
		get { return _data; }
	}

	public void Set(string value, bool notify)
	{
		if (_selectedItem == value)
		{
			return;
		}
		_selectedItem = value;
		int index = value != null ? items.IndexOf(value) : -1;
		_data = index >= 0 && index < itemData.Count ? itemData[index] : null;
		if (notify)
		{
			EventDelegate.Execute(onChange);
		}
	}

	public void AddItem(string text)
	{
		AddItem(text, null);
	}

	public void AddItem(string text, object data)
	{
		// The item list may have been changed directly: keep the data in line with it.
		while (itemData.Count > items.Count)
		{
			itemData.RemoveAt(itemData.Count - 1);
		}
		while (itemData.Count < items.Count)
		{
			itemData.Add(null);
		}
		items.Add(text);
		itemData.Add(data);
	}

	public void RemoveItem(string text)
	{
		int index = items.IndexOf(text);
		if (index >= 0)
		{
			items.RemoveAt(index);
			if (index < itemData.Count)
			{
				itemData.RemoveAt(index);
			}
		}
	}

	public void Clear()
	{
		items.Clear();
		itemData.Clear();
	}
}
