using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The data of one row of a virtual list; subclasses carry what their row shows.
	/// </summary>
	public class VirtualEntryData
	{
		public float EntryHeight;
	}

	/// <summary>
	/// A row of a virtual list. The list hands it the data to show each time the row is (re)used.
	/// </summary>
	public class VirtualListEntry : MonoBehaviour
	{
		public VirtualEntryData data { get; private set; }

		public virtual void SetupItemData(VirtualEntryData data)
		{
			this.data = data;
			RectTransform rect = GetComponent<RectTransform>();
			if (rect != null)
			{
				rect.sizeDelta = new Vector2(rect.sizeDelta.x, data.EntryHeight);
			}
		}
	}

	/// <summary>
	/// A scrolling list of rows of different heights, each row made from the entry prefab and
	/// handed its data; the content grows to hold them all.
	/// </summary>
	public class VirtualListScroller : MonoBehaviour
	{
		public VirtualListEntry entryPrefab;
		public RectTransform content;
		public float defaultEntryHeight = 100f;

		List<VirtualListEntry> rows = new List<VirtualListEntry>();

		public void Initialize(List<VirtualEntryData> entries)
		{
			ClearContents();
			float top = 0f;
			foreach (VirtualEntryData entry in entries)
			{
				VirtualListEntry row = Instantiate(entryPrefab, content);
				row.gameObject.SetActive(true);
				row.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -top);
				row.SetupItemData(entry);
				rows.Add(row);
				top += entry.EntryHeight;
			}
			content.sizeDelta = new Vector2(content.sizeDelta.x, top);
		}

		public void ClearContents()
		{
			foreach (VirtualListEntry row in rows)
			{
				Destroy(row.gameObject);
			}
			rows.Clear();
		}
	}
}
