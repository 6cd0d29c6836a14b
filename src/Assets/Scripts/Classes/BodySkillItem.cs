/*
 * Shows one body-stat upgrade row keyed by "hp", "atk" or "def". It reads the current level from
 * the player status, then looks up the entries for that level and the next one in
 * M.master.bodySkill to show the current bonus and the upgrade button. A null or empty key hides
 * the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class BodySkillItem : MonoBehaviour, IItem {

	private MenuController menuController;
	public Image image;
	public Image background;
	public GameObject main;
	public GameObject detail;
	public Text skillName;
	public Text status;
	public Selectable buyButton;
	public Text buyText;
	public Text buyCost;

	public string data;

	private int indexInAll;

	// Use this for initialization
	void Awake () {
		menuController = GameObject.FindWithTag("GameController").GetComponent<MenuController>();
	}

	void Update () {

	}

	public void OnHideItem() {
		data = string.Empty;
		image.sprite = null;
		image.enabled = false;
		skillName.text = string.Empty;
		status.text = string.Empty;
		buyButton.gameObject.SetActive(false);
		main.SetActive(false);
		if (background != null) background.color = new Color(0, 0, 0, 0);
		if (detail != null) detail.SetActive(false);
	}

	public void SetData(object dat) {
		OnUpdateItem(dat);
	}

	public void OnUpdateItem(object dat) {
		if (dat == null || (string)dat == string.Empty) {
			OnHideItem();
			return;
		}
		main.SetActive(true);
		// The icon is reloaded only when the key changes. OnHideItem clears data, so a row that is
		// hidden and then shown again reloads its icon.
		if (data != (string)dat) {
			data = (string)dat;
			image.enabled = true;
			switch (data) {
			case "hp": image.sprite = (Sprite)Resources.Load("Texture/body", typeof(Sprite)); break;
			case "atk": image.sprite = (Sprite)Resources.Load("Texture/weapon128", typeof(Sprite)); break;
			case "def": image.sprite = (Sprite)Resources.Load("Texture/shield128", typeof(Sprite)); break;
			}
			// Scale runs from 0.3 to 1.0 and follows the ratio of the sprite's diagonal to the
			// image's diagonal, capped at 1. A 64-pixel diagonal in a 128-pixel image gives 0.3 +
			// 0.5*0.7 = 0.65.
			float scale = 0.3f + Mathf.Min(1.0f, image.sprite.rect.size.magnitude / image.rectTransform.rect.size.magnitude) * 0.7f;
			image.rectTransform.localScale = new Vector3(scale, scale, 0.0f);
		}
		// Any key other than the three known ones keeps level 0.
		int currentLv = 0;
		switch (data) {
		case "hp": currentLv = menuController.playerStatus.hpLv; break;
		case "atk": currentLv = menuController.playerStatus.atkLv; break;
		case "def": currentLv = menuController.playerStatus.defLv; break;
		}
		// Find returns null when nothing matches. The status line reads bodyskill.value, so an
		// entry must exist for the current level.
		var bodyskill = M.master.bodySkill.Find(d => d.type == data && d.lv == currentLv);
		var nextLvBodyskill = M.master.bodySkill.Find(d => d.type == data && d.lv == currentLv + 1);
		if (detail != null) detail.SetActive(true);
		status.text = "+ " + bodyskill.value;
		skillName.text = "LV:" + currentLv + "   " + M.Str(data + @"_s");
		// No entry for the next level means the maximum is reached, so the upgrade button is
		// hidden.
		if (nextLvBodyskill == null) {
			buyButton.gameObject.SetActive(false);
		} else {
			// The label shows the gain: a current value of 10 and a next value of 15 gives "+ 5".
			buyText.text = M.Str(data + @"_s") + @" + " + (nextLvBodyskill.value - bodyskill.value);
			buyCost.text = @"- " + nextLvBodyskill.exp;
			buyButton.gameObject.SetActive(true);
			// The button is clickable only when the player's exp is at least the next level's
			// cost.
			buyButton.interactable = menuController.playerStatus.exp >= nextLvBodyskill.exp;
		}
	}

	public void Refresh() {
		OnUpdateItem(data);
	}

	public void OnSelect() {
		
	}

	public void ToggleSelection() {
		
	}

	public void SetItemIndex(int index) {
		indexInAll = index;
	}

	public void OnBuy() {
		// Passes the stat key, not a level or a cost, to MenuController.
		menuController.BuyBodySkill(data);
	}
}
