/*
 * List row in the menu that shows one stored combo as a count plus a row of input icons. SetData
 * and OnUpdateItem rebuild the row from a string array, and a null value hides it. OnSelect
 * reports the row's index, given by SetItemIndex, to ancestors by message.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Script;

/// <summary>
/// メニュー画面で過去ログをリスト表示する時のコンボリストアイテム
/// </summary>
public class ComboItem : MonoBehaviour,IItem
{
	private MenuController menuController;
	public Image background;


	public GameObject main;
	public GameObject detail;
	public Transform inputHistory;
	public Text text;

	public string[] data;

	private int indexInAll = 0;

	void Awake()
	{
		menuController = GameObject.FindWithTag ("GameController").GetComponent<MenuController>();
	}

	void Update () {
	}

	#region IItem
	public void OnHideItem ()
	{
		this.data = null;
		text.text = string.Empty;
		main.SetActive (false);
		if (background != null)
		background.color = new Color (0, 0, 0, 0);
		if (detail != null)
			detail.SetActive (false);
	}

	public void SetData (object dat)
	{
		this.OnUpdateItem (dat);
	}

	public void OnUpdateItem (object dat)
	{
		if (dat == null) {
			OnHideItem ();
			return;
		} else {
			// Any value that is not a string array makes this cast throw InvalidCastException.
			this.data = (string[])dat;
		}
		main.SetActive (true);
		// The count includes no entries, which draw no icon.
		text.text = this.data.Length.ToString ();
		if (detail != null)
			detail.SetActive (true);

		// Destroy takes effect at the end of the frame, so the old icons stay children while this
		// loop runs.
		foreach (Transform disp in inputHistory) {
			Destroy (disp.gameObject);
		}
		foreach (string input in this.data) {
			if (input == "no")
				continue;
			// Tap inputs use the circle sprite; every other input uses the up arrow rotated about
			// z: right 270, down 180, left 90.
			string fileName = input == "tap" || input == "TAP" ? "circle" : "up";
			GameObject go = new GameObject ("temp");
			Image img = go.AddComponent<Image> ();
			img.preserveAspect = true;
			img.transform.localRotation = Quaternion.Euler (0, 0,
				(input == "right" || input == "RIGHT") ? 270:
				(input == "down" || input == "DOWN") ? 180:
				(input == "left" || input == "LEFT") ? 90 : 0
			);
			// An upper-case first letter marks a just input: LEFT loads Texture/up_just_fill
			// tinted yellow, left loads up_fill tinted light cyan. Each input needs at least one
			// character.
			img.sprite = Resources.Load<Sprite>("Texture/" + fileName + 
				(char.IsUpper(input[0]) ? "_just" : string.Empty) + 
				"_fill");
			img.color = char.IsUpper(input[0])  ? Color.yellow : new Color(0.7f, 1.0f, 1.0f);

			img.transform.SetParent (inputHistory, false);

		}
	}

	public void Refresh()
	{
		this.OnUpdateItem (data);
	}

	public void OnSelect ()
	{
		// DontRequireReceiver keeps this from failing when no ancestor handles ItemSelected.
		SendMessageUpwards ("ItemSelected", indexInAll, SendMessageOptions.DontRequireReceiver);
	}

	public void ToggleSelection ()
	{
	}
	public void SetItemIndex (int index)
	{
		this.indexInAll = index;
	}

	public void OnPlay() {
	}

	#endregion IItem

}
