/*
 * Shows one BagGear as a list row and keeps its worn mark current. Refresh looks up the gear's
 * master row by baseId for its name, type and main stat, and lists the extra stats. Update then
 * compares the row's id with the worn item of the same slot every frame. OnSelect and OnDetail
 * hand the gear to the MenuController found in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// 装備リストの行、装備の詳細・合成表示
public class GearItem : MonoBehaviour, IItem {

	private MenuController menuController;
	public GameObject main;
	public Text itemName;
	public Text status;
	public Text plus;
	public Text options;
	public GameObject equipMark;
	public GameObject lockMark;

	public BagGear data;

	private int indexInAll;
	private string gearType;

	void Awake () {
		// クエストのパネルではMenuControllerは無い
		menuController = GameObject.FindWithTag("GameController").GetComponent<MenuController>();
	}

	public void OnHideItem() {
		data = null;
		main.SetActive(false);
	}

	public void SetData(object dat) {
		OnUpdateItem(dat);
	}

	public void OnUpdateItem(object dat) {
		data = (BagGear)dat;
		Refresh();
	}

	public void Refresh() {
		main.SetActive(data != null);
		if (data == null) return;
		Master.GEAR gear = M.master.gear.Find(d => d.id == data.baseId);
		gearType = gear.type;
		itemName.text = M.Str(gear.name);
		status.text = gear.type == "weapon" ? M.StatusValue("atk", data.atk) : M.StatusValue("def", data.def);
		plus.text = data.plus > 0 ? "+" + data.plus : string.Empty;
		var lines = new List<string>();
		for (int i = 0; i < data.addType.Count; i++) lines.Add(M.StatusValue(data.addType[i], data.addValue[i]));
		// Fixed stats come after the added ones, with a ◆ prefix; each type list is read with its
		// value list by the same index.
		for (int i = 0; i < data.fixType.Count; i++) lines.Add("◆" + M.StatusValue(data.fixType[i], data.fixValue[i]));
		options.text = string.Join("\n", lines.ToArray());
		lockMark.SetActive(data.locked);
		Update();
	}

	// 装備中マークは今の装備に合わせる（空の行は自分の種類の枠が空の時だけ）
	void Update() {
		if (data == null) return;
		PlayerStatus s = menuController != null ? menuController.playerStatus : null;
		// Any type besides weapon, armor and shield is compared with the wing slot.
		string worn = s == null ? null : gearType == "weapon" ? s.weaponId() : gearType == "armor" ? s.armorId() : gearType == "shield" ? s.shieldId() : s.wingId();
		equipMark.SetActive(worn == data.id);
	}

	// 装備する（合成の素材選択中は素材に）
	public void OnSelect() {
		menuController.SelectGear(data);
	}

	public void OnDetail() {
		menuController.ShowDetail(data);
	}

	public void ToggleSelection() {
	}

	public void SetItemIndex(int index) {
		indexInAll = index;
	}
}
