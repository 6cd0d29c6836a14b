/*
 * Shows a long data array in a ScrollRect with only a small pool of item copies. A copy that
 * scrolls off one end is moved to the other end and refilled through SendMessage calls:
 * OnUpdateItem or OnHideItem, SetItemIndex and ToggleSelection. Start sizes the pool to the
 * viewport. Assigning data stretches the content and rebuilds one snap point per entry. Update
 * recycles items and eases the normalized scroll position toward a snap target. The drag handlers
 * record the nearest point when a drag starts and choose the target when it ends, and the
 * prev/next buttons are shown or hidden from that target.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class ScrollList : MonoBehaviour, IEndDragHandler, IDragHandler {

	/// ********************************* variables for loop items **********************************///
	public bool isVertical;
	// 縦スクロールやで
	[SerializeField] private RectTransform itemPrefab;
	// リストを入れ替えるやつ
	[SerializeField] private RectTransform content;

	//	すでに最初のアイテムが上にあるか判定用
	int minID;
	/// <summary>
	/// Data index of the selected item, reset to -1 by new data; ItemSendMessage uses it to keep or
	/// clear the EventSystem selection.
	/// </summary>
	int currentSelectedIndex = 0;

	/// <summary>
	/// Holds a snap index requested before the points exist; Start applies it once the first
	/// UpdateItems has built them.
	/// </summary>
	int startIndex;
	/// ********************************* variable for snaping **********************************///

	//	前後にどこかにスナップさせるねん
	public Selectable prevButton, nextButton;

	//	いくつかスナップポイントあるよ
	float[] points;

	//	勝手に移動した時の速度？
	[Tooltip("How quickly the GUI snaps to each panel")]
	public float snapSpeed;

	public float inertiaCutoffMagnitude;

	/// <summary>
	/// Normalized distance between neighbouring snap points, 1/(screens-1); 5 entries give 0.25.
	/// </summary>
	float stepSize;
	//	スクロール操作するねん
	ScrollRect scroll;

	bool LerpH;
	//	水平どこまで移動するかの確認
	float targetH;

	bool LerpV;
	//	垂直どこまで移動すんねん
	float targetV;

	// なんかのスタート地点
	int dragStartNearest;
	bool dragInit = true;
	/// <summary>
	/// Lets SnapToNext and SnapToPrevious overshoot an end by almost a full step before they count
	/// it as past the end.
	/// </summary>
	float stepSizeTolerance = 0.99f;

	public int index {
		get;
		private set;
	}

	RectTransform _rectTransform;
	protected RectTransform rectTransform { get {
			if (_rectTransform == null) {
				_rectTransform = GetComponent<RectTransform> ();
			}
			return _rectTransform;
		}
	}

	List<RectTransform> itemList = new List<RectTransform> ();
	/// <summary>
	/// Pool size; Start replaces it with the viewport length in items plus 3, capped at maxRange.
	/// </summary>
	int num = 10;
	int maxNum = 20;
	int maxRange = 500;

	[Tooltip("how many screens or pages are there within the content (steps)")]
	public int screens = 1;
	[Tooltip("Snap horizontally")]
	public bool snapInH = true;
	public bool snapInV = true;

	float itemSize;

	object[] _data;
	public object[] data {
		get {
			return _data;
		}
		set {
			// Every assignment refills the visible items and rebuilds the snap points at once, and
			// the selection is dropped.
			_data = value;
			maxNum = value == null ? 0 : value.Length;
			currentSelectedIndex = -1;
			UpdateItems();
		}
	}

	public void UpdateItems() {
		if(itemList.Count == 0) return;
		for(var i = 0; i < num; i++) {
			// minID is the pool slot that holds data position index, so slot (minID+i) wrapped by
			// num shows data index+i; with num 7, minID 5 and i 3, that is slot 1.
			var id = (minID + i < num) ? minID + i : minID + i - num;
			ItemSendMessage(itemList[id], index + i);
		}
		// The content gets the full length itemSize*maxNum, so the ScrollRect can scroll over
		// every entry even though only num objects exist.
		content.SetSizeWithCurrentAnchors(isVertical ? RectTransform.Axis.Vertical : RectTransform.Axis.Horizontal, itemSize * maxNum);


		// # この数でページを追加するよ
		this.screens = maxNum;

		if(screens > 1) {
			points = new float[screens];

			// Points are evenly spread from 0 to 1; with 5 screens they are 0, 0.25, 0.5, 0.75 and
			// 1.
			stepSize = 1f / (screens - 1);

			for(int i = 0; i < screens; i++) {
				points[i] = i * stepSize;
			}
		} else {
			points = new float[1];
			points[0] = 0;
		}

		TogglePrevNextButton();

		for(int i = 0; i < itemList.Count; ++i) {
			itemList[i].SendMessage("ToggleSelection");
		}

		Log.p("scroll updateitems");
	}

	/// <summary>
	/// Puts the pool back into its starting layout and scroll position, but sends no data to the
	/// items.
	/// </summary>
	public void SnapToBasePosition() {
		Log.p("snaptobase");
		index = 0;
		minID = 0;
		if(scroll) {
			scroll.verticalNormalizedPosition = 1;
			scroll.horizontalNormalizedPosition = 0;
			for(var i = 0; i < num; i++) {
				itemList[i].anchoredPosition = isVertical ? new Vector2(0f, -itemSize * i) : new Vector2(itemSize * i, 0f);
				itemList[i].gameObject.SetActive(true);
			}
		}
	}

	void Start() {
		index = 0;
		itemSize = isVertical ? itemPrefab.sizeDelta.y : itemPrefab.sizeDelta.x;

		RectTransform rt = GetComponent<RectTransform>();
		// With a 600 px viewport and 100 px items, this gives 6+3 = 9 pooled items.
		num = Mathf.Min(maxRange, (int)Mathf.Ceil((isVertical ? rt.rect.height : rt.rect.width) / itemSize) + 3);
		for(int i = 0; i < num; i++) {

			RectTransform item = (RectTransform)Instantiate(itemPrefab);
			item.SetParent(content, false);
			item.name = itemPrefab.name + "_" + i.ToString();
			item.anchoredPosition = isVertical ? new Vector2(0f, -itemSize * i) : new Vector2(itemSize * i, 0f);
			item.gameObject.SetActive(true);
			itemList.Add(item);
		}
		minID = 0;

		if(snapInH || snapInV) {
			scroll = gameObject.GetComponent<ScrollRect> ();
			scroll.inertia = true;
		}
		UpdateItems();
		if(startIndex != 0) {
			SnapToIndex(startIndex);
		}
	}

	void Update () {
		// Moves the leading item to the far end while it sits more than two item lengths past the
		// viewport start and data remains beyond the pool; the while loop catches up after a fast
		// scroll.
		while(index < maxNum - num && currentPosition < -itemSize * 2) {
			itemList[minID].anchoredPosition = isVertical ? new Vector2(0f, itemList[minID].anchoredPosition.y - itemSize * num) : 
				new Vector2(itemList[minID].anchoredPosition.x + itemSize * num, 0f);
			Log.p("+移動 " + minID + " : " + (index + itemList.Count));
			ItemSendMessage(itemList[minID], index + itemList.Count);

			minID++;
			if(minID >= itemList.Count) minID = 0;
			index ++;
		}
		// Scrolling back places the previous slot one item before the current leading item once
		// that item is less than half an item past the start.
		while(index > 0 && currentPosition > -itemSize * 0.5) {
			int id = (minID == 0) ? itemList.Count - 1 : minID - 1;
			itemList[id].anchoredPosition = isVertical ?
				new Vector2(0f, itemList[minID].anchoredPosition.y + itemSize) :
				new Vector2(itemList[minID].anchoredPosition.x - itemSize, 0f);
			minID = id;

			index --;

			Log.p("-移動 " + id + " : " + index);
			ItemSendMessage(itemList[minID], index);
		}

		//Snapping
		if(LerpH) {
			// Eases by the fraction snapSpeed*deltaTime each frame and stops once
			// Mathf.Approximately reports the target reached.
			scroll.horizontalNormalizedPosition = Mathf.Lerp(scroll.horizontalNormalizedPosition, targetH, snapSpeed * Time.deltaTime);
			if(Mathf.Approximately(scroll.horizontalNormalizedPosition, targetH)) {
				LerpH = false;
			}
		}
		if(LerpV) {
			scroll.verticalNormalizedPosition = Mathf.Lerp(scroll.verticalNormalizedPosition, targetV, snapSpeed * Time.deltaTime);
			if(Mathf.Approximately(scroll.verticalNormalizedPosition, targetV)) {
				LerpV = false;
			}
		}
	}

	private object GetDataAt(int i) {
		// An index past the data end yields null, so the item receiving it is hidden.
		return data == null || data.Length <= i ? null : data[i];
	}

	private void ItemSendMessage(RectTransform item, int i) {
		object dat = GetDataAt(i);
		if(dat == null) {
			item.SendMessage("OnHideItem");
		} else {
			item.SendMessage("OnUpdateItem", dat);
		}
		item.SendMessage("SetItemIndex", i);
		item.SendMessage("ToggleSelection");

		// # 選択中アイテムのindexが今表示されている領域外なら選択解除
		if(currentSelectedIndex < index || index + num <= currentSelectedIndex) {
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		} else {
			// # 選択中に設定
			int target = currentSelectedIndex - index;
			// Converts the data index to a pool slot the same way as UpdateItems.
			int rep = (minID + target) % num;
			// # ボタンの直下のGameObject
			if(itemList[rep].GetComponent<Selectable>() == null) {
				if(itemList[rep].gameObject.GetComponentInChildren<Selectable>() == null) {
					return;
				}else{
					UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(itemList[rep].gameObject.GetComponentInChildren<Selectable>().gameObject);
				}
			} else {
				// # ボタンの直下のGameObject
				UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(itemList[rep].gameObject);
			}
		}
	}

	public void ItemSelected(int i) {
		currentSelectedIndex = i;
		for(int j = 0; j < itemList.Count; ++j) {
			itemList[j].SendMessage("ToggleSelection");
		}
		Log.p("scrollList itemselected");
	}

	/**
	 * scrollの挙動繰り上げ
	 */
	public void OnEndDrag(PointerEventData data) {
		int nearestIndex = FindNearest(isVertical ? scroll.verticalNormalizedPosition : scroll.horizontalNormalizedPosition, points);

		// If the drag ends at the same point it started from but the release is fast, the target
		// moves one point by the sign of the x velocity, clamped to the point range.
		if(nearestIndex == dragStartNearest) {
			if(scroll.velocity.sqrMagnitude > inertiaCutoffMagnitude * inertiaCutoffMagnitude) {
				if(scroll.velocity.x < 0f) {
					nearestIndex = dragStartNearest + 1;
				} else if(scroll.velocity.x > 1f) {
					nearestIndex = dragStartNearest - 1;
				}
				nearestIndex = Mathf.Clamp(nearestIndex, 0, points.Length - 1);
			}
		}
		// A snap starts only when the position lies strictly between 0 and 1, so a list resting at
		// either end is left alone.
		if(scroll.horizontal && snapInH && scroll.horizontalNormalizedPosition > 0 && scroll.horizontalNormalizedPosition < 1) {
			targetH = points[nearestIndex];
			LerpH = true;
		}
		if(scroll.vertical && snapInV && scroll.verticalNormalizedPosition > 0 && scroll.verticalNormalizedPosition < 1) {
			targetV = points[nearestIndex];
			LerpV = true;
		}
		TogglePrevNextButton();
		dragInit = true;
	}

	public void OnDrag(PointerEventData data) {
		if(dragInit) {
			dragStartNearest = FindNearest(isVertical ? scroll.verticalNormalizedPosition : scroll.horizontalNormalizedPosition, points);
			dragInit = false;
		}
		LerpH = false;
		LerpV = false;
	}

	/// <summary>
	/// Returns the first closest entry, which breaks ties toward the lower index, and returns 0 for
	/// a null array.
	/// </summary>
	int FindNearest(float f, float[] array) {
		if(array == null) return 0;
		float distance = Mathf.Infinity;
		int output = 0;
		for(int index = 0; index < array.Length; index++) {
			if(Mathf.Abs(array[index] - f) < distance) {
				distance = Mathf.Abs(array[index] - f);
				output = index;
			}
		}
		return output;
	}

	public int currentShowIndex {
		get { return FindNearest(scroll.horizontalNormalizedPosition, points); }
	}
	public void SnapToIndex(int i) {
		// Called before Start has built the points, the request is stored and applied later.
		if(points == null) {
			startIndex = i;
			return;
		}
		targetH = points[Mathf.Min(Mathf.Max(0, i), points.Length - 1)];
		LerpH = true;
		TogglePrevNextButton();
	}

	// # 次ページ
	public void SnapToNext() {
		targetH = scroll.horizontalNormalizedPosition + stepSize;
		// With stepSize 0.25, going from 0.9 gives 1.15, which is still within the tolerance, so
		// it snaps to the nearest point (1); going from 1.0 gives 1.25, which is past it, so it
		// wraps to 0 or stays at 1.
		if(targetH > 1 + stepSizeTolerance * stepSize) {
			if(wrapAround) {
				targetH = 0;
			} else {
				targetH = 1;
			}
		} else {
			targetH = points[FindNearest(targetH, points)];
		}
		LerpH = true;
		TogglePrevNextButton();
	}

	// # 前ページ
	public void SnapToPrevious() {
		targetH = scroll.horizontalNormalizedPosition - stepSize;
		if(targetH < 0 - stepSizeTolerance * stepSize) {
			if(wrapAround) {
				targetH = 1;
			} else {
				targetH = 0;
			}
		} else {
			targetH = points[FindNearest(targetH, points)];
		}
		LerpH = true;
		TogglePrevNextButton();
	}

	private void TogglePrevNextButton() {
		if(prevButton != null) {
			// Next is hidden once the target is within a tenth of a step of the last point.
			prevButton.gameObject.SetActive(targetH > 0);
		}
		if(nextButton != null) {
			nextButton.gameObject.SetActive(targetH < points[points.Length - 1] - stepSize * 0.1);
		}
	}

	float currentPosition {
		get {
			// Pixel offset of the leading pooled item from the viewport start; it turns negative
			// as the item scrolls past the start.
			return isVertical ? -content.anchoredPosition.y - itemList[minID].anchoredPosition.y : content.anchoredPosition.x + itemList[minID].anchoredPosition.x;
		}
	}

	public bool wrapAround;
}
