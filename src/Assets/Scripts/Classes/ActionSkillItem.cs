/*
 * Shows one attack skill as a row in a menu list. It fills in the name, the damage and power text,
 * a learn or level-up button whose state depends on the player's exp, and a row of icons for the
 * inputs recorded for that skill. Awake finds the MenuController through the "GameController" tag,
 * so it must run before any update call. SetData and Refresh both go through OnUpdateItem, and
 * passing null hides the row. The select, buy and play handlers forward to the parent or to
 * MenuController.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionSkillItem : MonoBehaviour, IItem {

	private MenuController menuController;
	public Image background;
	public GameObject main;
	public GameObject detail;
	public Text lvText;
	public Text itemName;
	public Text status;
	public Selectable buyButton;
	public Text buyText;
	public Text buyCost;

	public Master.ATTACK data;

	public Transform inputHistory;
	public GameObject historyItem;

	/// <summary>
	/// Set by SetItemIndex and sent with the ItemSelected message so the receiver knows which row
	/// was picked.
	/// </summary>
	private int indexInAll;

	// Use this for initialization
	void Awake () {
		menuController = GameObject.FindWithTag("GameController").GetComponent<MenuController>();
	}

	// Update is called once per frame
	void Update () {

	}

	public void OnHideItem() {
		data = null;
		itemName.text = string.Empty;
		status.text = string.Empty;
		lvText.text = string.Empty;
		main.SetActive(false);
		if (background != null) background.color = new Color(0, 0, 0, 0);
		if (detail != null) detail.SetActive(false);
	}

	public void SetData(object dat) {
		OnUpdateItem(dat);
	}

	public void OnUpdateItem(object dat) {
		if (dat == null) {
			OnHideItem();
			return;
		}
		// The cast throws InvalidCastException if the caller passes anything other than a
		// Master.ATTACK.
		data = (Master.ATTACK)dat;
		main.SetActive(true);
		itemName.text = M.Str(data.name_jp);
		itemName.fontStyle = (M.language == SystemLanguage.Japanese) ? FontStyle.Bold : FontStyle.Normal;
		buyText.fontStyle = (M.language == SystemLanguage.Japanese) ? FontStyle.Bold : FontStyle.Normal;
		buyText.color = Color.white;
		buyCost.color = Color.white;
		// The damage uses the player's level for this skill, or level 1 when attackLVList has no
		// entry for it.
		status.text =
			M.Str(@"atk_s") + @" " + M.getSkillDamage(data.damage, menuController.playerStatus.attackLVList.ContainsKey(data.id) ? menuController.playerStatus.attackLVList[data.id] : 1) + "%\n" +
			M.Str(@"power_s") + @" " + data.power + "%";
		if (detail != null) detail.SetActive(true);
		// The skill is not learned yet, so the cost below is computed for level 0 and no level
		// prefix is shown.
		if (!menuController.playerStatus.attackIdList.Contains(data.id)) {
			buyButton.gameObject.SetActive(true);
			lvText.text = string.Empty;
			if (menuController.gettableAttackSkills.Contains(data.id)) {
				// The button is enabled only when the player's exp covers the skill's base exp,
				// and its label changes to match.
				buyButton.interactable = data.exp <= this.menuController.playerStatus.exp;
				buyText.text = M.Str(buyButton.interactable ? @"習得！" : @"習得可能");
			} else {
				buyButton.interactable = false;
				buyText.text = M.Str(@"習得不可");
				buyText.color = Color.gray;
				buyCost.color = Color.gray;
			}
			// An enabled button is drawn at alpha 0.7 and a disabled one at 0.4.
			buyButton.image.color = new Color(1, 1, 1, buyButton.interactable ? 0.7f : 0.4f);
			buyCost.text = "- " + M.getAttackLVupCost(data.exp, 0);
		} else {
			// A learned id is expected to have an entry in attackLVList, because the indexer
			// throws otherwise. At M.maxAttackLV the button is hidden.
			if (menuController.playerStatus.attackLVList[data.id] < M.maxAttackLV) {
				buyButton.gameObject.SetActive(true);
				itemName.text =
					"Lv" + menuController.playerStatus.attackLVList[data.id] + " " +
					itemName.text;
				buyText.text = M.Str(@"レベルアップ");
				int exp = M.getAttackLVupCost(data.exp, menuController.playerStatus.attackLVList[data.id]);
				buyButton.interactable = exp <= this.menuController.playerStatus.exp;
				buyButton.image.color = new Color(1, 1, 1, buyButton.interactable ? 0.7f : 0.4f);
				buyCost.text = "- " + exp;
			} else {
				itemName.text =
					"Lv" + menuController.playerStatus.attackLVList[data.id] + " " +
					itemName.text;
				buyButton.gameObject.SetActive(false);
			}
		}
		// Old icons are removed first; otherwise each refresh would add another full set of
		// inputs.
		foreach (Transform child in inputHistory) {
			Destroy(child.gameObject);
		}
		if (!menuController.attackSkillInputs.ContainsKey(data.id)) return;
		foreach (var item in menuController.attackSkillInputs[data.id]) {
			// Entries equal to "no" produce no icon.
			if (item == "no") continue;
			// A tap uses the circle sprite, and every direction uses the up arrow rotated into
			// place. For example, "left" gives the up arrow turned 90 degrees, and "LEFT" gives
			// the "_just" variant tinted yellow.
			var type = item == "tap" || item == "TAP" ? "circle" : "up";
			var i = Instantiate(historyItem).GetComponent<Image>();
			i.transform.localRotation = Quaternion.Euler(
				0, 0,
				item == "right" || item == "RIGHT" ? 270 :
				item == "down" || item == "DOWN" ? 180 :
				item == "left" || item == "LEFT" ? 90 : 0
			);
			i.sprite = (Sprite)Resources.Load("Texture/" + type + (char.IsUpper(item[0]) ? "_just": string.Empty), typeof(Sprite));
			i.color = char.IsUpper(item[0]) ? Color.yellow : new Color(0.7f, 1, 1);
			// Passing false keeps the prefab's local layout values instead of keeping its world
			// position.
			i.transform.SetParent(inputHistory, false);
		}
	}

	public void Refresh() {
		OnUpdateItem(data);
	}

	public void OnSelect() {
		// DontRequireReceiver avoids an error when no parent handles ItemSelected.
		SendMessageUpwards(@"ItemSelected", indexInAll, SendMessageOptions.DontRequireReceiver);
	}

	public void ToggleSelection() {

	}

	public void SetItemIndex(int index) {
		indexInAll = index;
	}

	public void OnBuy() {
		menuController.GetActionSkill(this.data);
	}

	public void OnPlay() {
		menuController.PlayActionSkill(this.data.id);
	}
}
