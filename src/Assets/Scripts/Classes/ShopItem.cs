/*
 * Shows one shop row for a Master.UNIT, a Master.SHOP or a purchasing Product, chosen by runtime
 * type. OnUpdateItem fills in the name and price, and enables the buy button only when the
 * player's diamonds cover the cost. OnBuy then hands the matching purchase to MenuController, or
 * plays an error sound if the button is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

/// ショップの行。ユニット、ショップ（ハート、お金、装備）、ダイヤ（課金）
public class ShopItem : MonoBehaviour, IItem {

	private MenuController menuController;
	public GameObject main;
	public Text itemName;
	public Text price;
	public GameObject diamondMark;
	public Selectable buyButton;

	object data;

	private int indexInAll;

	void Awake () {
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
		data = dat;
		main.SetActive(dat != null);
		if (dat == null) return;
		int cost = 0;
		if (dat is Master.UNIT) {
			var unit = (Master.UNIT)dat;
			bool owned = menuController.bag.unit.Contains(unit.id);
			itemName.text = M.Str(unit.name);
			// An owned unit costs 0, so its button is enabled for any diamond count from 0 and
			// OnBuy equips the unit again.
			cost = owned ? 0 : unit.price;
			price.text = owned ? M.Str("所持") : cost.ToString();
		} else if (dat is Master.SHOP) {
			var shop = (Master.SHOP)dat;
			itemName.text = M.Str(shop.type) + " +" + shop.num;
			cost = shop.cost;
			price.text = cost.ToString();
		} else {
			var product = (Product)dat;
			itemName.text = M.Str(product.definition.id);
			// A Product keeps cost 0 because it is priced in the store's localized currency, so
			// the diamond mark is hidden and diamonds do not block it.
			price.text = product.metadata.localizedPriceString;
		}
		diamondMark.SetActive(cost > 0);
		buyButton.interactable = menuController.playerStatus.diamond >= cost;
	}

	// 買う（持っているユニットはもう一度着る）
	public void OnBuy() {
		if (!buyButton.interactable) {
			Sound.Instance.PlaySE("error");
		} else if (data is Master.UNIT) {
			var unit = (Master.UNIT)data;
			if (menuController.bag.unit.Contains(unit.id)) {
				menuController.SetUnit(unit.name);
				Sound.Instance.PlaySE("equip");
			} else {
				menuController.OnBuyUnit(unit);
			}
		} else if (data is Master.SHOP) {
			menuController.OnBuyShop((Master.SHOP)data);
		} else if (data is Product) {
			menuController.OnBuyDiamond(((Product)data).definition.id);
		}
	}

	public void OnSelect() {
		SendMessageUpwards("ItemSelected", indexInAll, SendMessageOptions.DontRequireReceiver);
	}

	public void ToggleSelection() {
	}

	public void SetItemIndex(int index) {
		indexInAll = index;
	}
}
