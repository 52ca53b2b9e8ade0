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
	/// A scrolling list of rows of different heights. Only the rows that fit in the viewport
	/// exist; as the content scrolls, the rows that leave it are reused for the data coming in.
	/// </summary>
	public class VirtualListScroller : MonoBehaviour
	{
		public VirtualListEntry entryPrefab;
		public RectTransform content;
		public RectTransform viewport;
		public float defaultEntryHeight = 100f;

		List<VirtualEntryData> entries = new List<VirtualEntryData>();
		List<float> entryTops = new List<float>();
		Dictionary<int, VirtualListEntry> shown = new Dictionary<int, VirtualListEntry>();
		Stack<VirtualListEntry> spare = new Stack<VirtualListEntry>();

		public void Initialize(List<VirtualEntryData> newEntries)
		{
			ClearContents();
			entries = newEntries;
			float top = 0f;
			foreach (VirtualEntryData entry in entries)
			{
				entryTops.Add(top);
				top += entry.EntryHeight;
			}
			content.sizeDelta = new Vector2(content.sizeDelta.x, top);
			content.anchoredPosition = Vector2.zero;
			Refresh();
		}

		public void ClearContents()
		{
			foreach (VirtualListEntry row in shown.Values)
			{
				row.gameObject.SetActive(false);
				spare.Push(row);
			}
			shown.Clear();
			entries = new List<VirtualEntryData>();
			entryTops.Clear();
		}

		void LateUpdate()
		{
			Refresh();
		}

		// Content scrolls up as anchoredPosition.y grows; a viewport of no height shows every row.
		void Refresh()
		{
			float from = content.anchoredPosition.y;
			float to = viewport.rect.height > 0f ? from + viewport.rect.height : float.MaxValue;
			for (int i = 0; i < entries.Count; i++)
			{
				bool visible = entryTops[i] + entries[i].EntryHeight > from && entryTops[i] < to;
				VirtualListEntry row;
				if (shown.TryGetValue(i, out row) && !visible)
				{
					shown.Remove(i);
					row.gameObject.SetActive(false);
					spare.Push(row);
				}
				else if (!shown.ContainsKey(i) && visible)
				{
					row = spare.Count > 0 ? spare.Pop() : Instantiate(entryPrefab, content);
					row.gameObject.SetActive(true);
					row.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -entryTops[i]);
					row.SetupItemData(entries[i]);
					shown[i] = row;
				}
			}
		}
	}
}
