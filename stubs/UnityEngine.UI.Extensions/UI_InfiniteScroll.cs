// Stand-in for UI Extensions' UI_InfiniteScroll: a looping row of pages (the active children of
// the ScrollRect's content, or of this object). Moving to a page takes half a second of unscaled
// time; the page then centred hears OnScrollCentered (IInfiniteScrollChild, in src).
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
	public class UI_InfiniteScroll : MonoBehaviour
	{
		const float scrollDuration = 0.5f;
		public int _itemCount;
		public bool isMoving;
		public float lastMove;
		public int currentPage;

		readonly List<Transform> items = new List<Transform>();
		float moveEnds;

		public void Init() {
			var scroll = GetComponent<ScrollRect>();
			Transform content = scroll != null && scroll.content != null ? scroll.content : transform;
			items.Clear();
			for (int i = 0; i < content.childCount; i++)
				if (content.GetChild(i).gameObject.activeSelf) items.Add(content.GetChild(i));
			_itemCount = items.Count;
			isMoving = false;
			currentPage = 0;
			Centered();
		}

		public void ScrollToNextPage(int step) {
			if (_itemCount == 0) return;
			currentPage = ((currentPage + step) % _itemCount + _itemCount) % _itemCount;
			isMoving = true;
			moveEnds = Time.unscaledTime + scrollDuration;
		}

		void Update() {
			if (isMoving && Time.unscaledTime >= moveEnds) {
				isMoving = false;
				Centered();
			}
		}

		void Centered() {
			lastMove = Time.unscaledTime;
			if (currentPage >= items.Count || items[currentPage] == null) return;
			foreach (var child in items[currentPage].GetComponents<IInfiniteScrollChild>()) child.OnScrollCentered();
		}
	}
}
