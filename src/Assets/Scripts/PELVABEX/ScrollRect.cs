// The game's scroll view: Unity's ScrollRect with an offset from the top-left, scroll events, and pages (one child of content per page, viewport-sized, side by side).
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PELVABEX{
	public class ScrollRect : UnityEngine.UI.ScrollRect
	{
		public enum SCROLL {
			NORMAL,
			PAGE,
		}

		public SCROLL scrollType = SCROLL.NORMAL;
		public bool ignoreClickedEvent = false;
		public ScrollEvent<Vector2> onScrollContent = new ScrollEvent<Vector2>();
		public ScrollEvent didEndScroll = new ScrollEvent();

		/// <summary>
		/// Called as (new page, previous page), and only when selectPage actually changes the page.
		/// </summary>
		private Action<int, int> pageChanged;
		private int _currentPage = 0;
		private Vector2 lastOffset;
		/// <summary>
		/// True while the offset changed on the last frame, so didEndScroll fires once, on the
		/// first frame it stays still.
		/// </summary>
		private bool moving = false;
		private SceneController touchScene;

		//同一节点上的触摸视图(ScrollGridView, RoomPanel...)交给场景的触摸分发, 一次
		void Start() {
			touchScene = Director.Instance.getActiveSceneController();
			foreach (ITouch view in GetComponents<ITouch>()) {
				touchScene.registerTouchListener(view);
			}
		}

		void OnDestroy() {
			// Start never ran, so nothing was registered.
			if (null == touchScene) {
				return;
			}
			foreach (ITouch view in GetComponents<ITouch>()) {
				touchScene.removeTouchListener(view);
			}
		}

		//content 从左上角滚过的距离
		public Vector2 offset {
			// The x sign flips because content moves left as it scrolls right; e.g.
			// anchoredPosition (-300, 40) gives offset (300, 40).
			get { return new Vector2(-content.anchoredPosition.x, content.anchoredPosition.y); }
		}

		public void scrollToOffset(Vector2 newOffset) {
			StopMovement();
			content.anchoredPosition = new Vector2(-newOffset.x, newOffset.y);
			// Recorded so that Update does not report this jump a second time.
			lastOffset = offset;
			onScrollContent.Invoke(lastOffset);
		}

		public Vector2 contentSize {
			get { return content.sizeDelta; }
			set { content.sizeDelta = value; }
		}

		public Vector2 viewPointSize {
			get { return (null != viewport ? viewport : transform as RectTransform).rect.size; }
		}

		public Vector2 viewSize {
			get { return (transform as RectTransform).rect.size; }
		}

		void Update() {
			Vector2 now = offset;
			if (now != lastOffset) {
				lastOffset = now;
				moving = true;
				onScrollContent.Invoke(now);
			} else if (moving) {
				moving = false;
				didEndScroll.Invoke();
			}
		}

		#region Pages
		public int currentPage {
			get { return _currentPage; }
		}

		public int totalPages {
			get { return content.childCount; }
		}

		public void addPageViewChangedListener(Action<int, int> listener) {
			pageChanged += listener;
		}

		public GameObject pageContentAt(int index) {
			// -1 means the last page; any other index out of range gives null.
			if (-1 == index) {
				index = totalPages - 1;
			}
			return (index < 0 || index >= totalPages) ? null : content.GetChild(index).gameObject;
		}

		public void insertPageContent(GameObject page, int index = -1) {
			page.transform.SetParent(content);
			page.transform.localScale = Vector3.one;
			if (index >= 0) {
				page.transform.SetSiblingIndex(index);
			}
			layoutPages();
		}

		public void removePageAtIndex(int index) {
			GameObject page = pageContentAt(index);
			if (null == page) {
				return;
			}
			// DestroyImmediate makes childCount drop before layoutPages runs; Destroy would leave
			// the page counted until the end of the frame.
			DestroyImmediate(page);
			layoutPages();
			// E.g. on page 2 of 3, removing a page moves to page 1; with no pages left,
			// currentPage is kept.
			if (_currentPage >= totalPages && totalPages > 0) {
				selectPage(totalPages - 1);
			}
		}

		public void removePageByName(string name) {
			Transform page = content.FindChild(name);
			if (null != page) {
				removePageAtIndex(page.GetSiblingIndex());
			}
		}

		public void selectPage(int index) {
			layoutPages();
			if (index < 0 || index >= totalPages) {
				return;
			}
			int prePage = _currentPage;
			_currentPage = index;
			// Page i sits at x = i × viewport width; y is kept.
			scrollToOffset(new Vector2(index * viewPointSize.x, offset.y));
			if (prePage != index && null != pageChanged) {
				pageChanged(index, prePage);
			}
		}

		//翻页: 松手时停到最近的一页
		public override void OnEndDrag(PointerEventData eventData) {
			base.OnEndDrag(eventData);
			if (SCROLL.PAGE == scrollType && totalPages > 0) {
				StopMovement();
				// E.g. with viewport width 400 and offset.x 620, 1.55 rounds to page 2. Math.Round
				// rounds halves to even, so 2.5 gives 2.
				selectPage(Mathf.Clamp((int)Math.Round(offset.x / viewPointSize.x), 0, totalPages - 1));
			}
		}

		//页面并排, 每页一个viewport大小
		private void layoutPages() {
			Vector2 size = viewPointSize;
			contentSize = new Vector2(size.x * totalPages, size.y);
			for (int i = 0; i < totalPages; i++) {
				// Places each page's centre in its slot relative to the content pivot; with pivot
				// (0, 1) and a 400×300 viewport, page 1 lands at (600, -150).
				content.GetChild(i).localPosition = new Vector3(size.x * (i + 0.5f - content.pivot.x), size.y * (0.5f - content.pivot.y), 0);
			}
		}
		#endregion
	}
}
