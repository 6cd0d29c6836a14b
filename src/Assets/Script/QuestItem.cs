/*
 * Fills one row of a scrolling quest menu from a collection of QUEST entries passed in by the
 * owning list. Each quest button is drawn open or locked from the saved cleared-quest ids, and
 * open buttons are enabled only when the player has enough stamina. A click passes that row's
 * quest to the MenuController found in Awake. Selecting the row reports its list index upward to
 * whichever parent handles ItemSelected.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using static Master;
using System.Collections.Generic;

public class QuestItem : MonoBehaviour, IItem {
	/// <summary>
	/// Set in Awake from the object tagged GameController, so that object must carry a
	/// MenuController before OnSelectQuest is used.
	/// </summary>
	MenuController menuController;
	int indexInAll;
	public Image background;
	public Text stageNumText;
	public Text stageNumText2;

	public Sprite lockButtonTexture;
	public Sprite openButtonTexture;
	/// <summary>
	/// Kept in step with data, so button i shows quest i; the collection passed in needs at least
	/// as many quests as there are buttons.
	/// </summary>
	public Selectable[] questButton;
	List<QUEST> data = new List<QUEST>();

	void Awake () {
		GameObject gameCtrl = GameObject.FindWithTag ("GameController");
		menuController = gameCtrl.GetComponent<MenuController> ();
	}

	void Update () {

	}


	/// <summary>
	/// 非選択処理.
	/// 
	/// </summary>
	public void OnHideItem()
	{		
		// # 透明
		transform.GetChild(0).gameObject.SetActive(false);
	}

	public void SetData(object dat) {
		OnUpdateItem(dat);
	}
	public void OnUpdateItem (object dat) {
		if(dat == null) {
			OnHideItem();
			return;
		}
		PlayerStatus playerStatus = M.Load<PlayerStatus>("playerStatus");
		transform.GetChild(0).gameObject.SetActive(true);
		// The object passed in must enumerate QUEST values, because the foreach casts every
		// element.
		IEnumerable list = dat as IEnumerable;
		data.Clear();
		foreach(QUEST x in list) {
			data.Add(x);
		}

		stageNumText.text = data[0].area.ToString();
		stageNumText2.text = data[0].area.ToString();

		List<int> clearedQuestList = new List<int>(M.LoadArray<int>("clearedQuest"));
		for (int i = 0; i < questButton.Length; i++) {
			// A quest opens when its need is 0 or appears among the saved cleared ids; for
			// example, need 12 opens only after 12 is cleared.
			if(data[i].need == 0 || clearedQuestList.Exists(d => d == data[i].need)){
				questButton[i].GetComponent<Image>().sprite = openButtonTexture;
				questButton[i].transform.Find("LockImage").gameObject.SetActive(false);
				// An open quest the player cannot afford stays visible but cannot be clicked:
				// stamina 4 against a cost of 5 gives false.
				questButton[i].interactable = playerStatus.stamina >= data[i].stamina;

				// STAMINAコスト
				questButton[i].transform.Find("heart").gameObject.SetActive(true);
				questButton[i].transform.Find("heart/Text").GetComponent<Text>().text = data[i].stamina.ToString();
				questButton[i].transform.Find("heart/Text2").GetComponent<Text>().text = data[i].stamina.ToString();
				// スタミナ足りなかったらグレー
				questButton[i].transform.Find("heart").GetComponent<Image>().color = playerStatus.stamina >= data[i].stamina ? new Color(1,1,1) : new Color(0.6f,0.6f,0.6f);

			}else {
				questButton[i].GetComponent<Image>().sprite = lockButtonTexture;
				questButton[i].transform.Find("LockImage").gameObject.SetActive(true);
				questButton[i].interactable = false;
				questButton[i].transform.Find("heart").gameObject.SetActive(false);
			}
		}
	}
	public void OnSelectQuest(int index) {
		menuController.StartQuest(data[index]);
	}

	/// <summary>
	/// 選択処理.
	/// </summary>
	public void OnSelect()
	{
		// SendMessageUpwards reaches ScrollList.ItemSelected on a parent, which stores this index
		// as the current selection.
		SendMessageUpwards("ItemSelected", indexInAll);
	}

	/// <summary>
	/// カーソルON/OFF
	/// </summary>
	public void ToggleSelection()
	{

	}

	//	リストのインデックス
	public void SetItemIndex(int index)
	{
		indexInAll = index;
	}
}
