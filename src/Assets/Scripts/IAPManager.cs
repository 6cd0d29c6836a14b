using UnityEngine;
using UnityEngine.Purchasing;

/// 課金（ダイヤ）。購入できたらMenuController.OnPurchaseSuccessで付与
public class IAPManager : IStoreListener {

	static readonly string[] productIds = { "diamond_10", "diamond_45", "diamond_120", "diamond_400", "diamond_1000" };
	IStoreController controller;

	/// <summary>
	/// Until OnInitialized stores the controller, GetList is empty and a purchase only plays the
	/// error sound.
	/// </summary>
	public IAPManager() {
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (string id in productIds) {
			builder.AddProduct(id, ProductType.Consumable);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	public Product[] GetList() {
		return controller == null ? new Product[0] : controller.products.all;
	}

	public void PurchaseItem(string id) {
		if (controller == null) {
			Sound.Instance.PlaySE("error");
			return;
		}
		controller.InitiatePurchase(id);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		this.controller = controller;
	}

	public void OnInitializeFailed(InitializationFailureReason error) {
		Log.p("課金初期化失敗 " + error);
	}

	/// <summary>
	/// Credited through the scene's MenuController. A Pending result leaves the purchase
	/// unfinished, so the store delivers it again later.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
		MenuController menu = GameObject.FindWithTag("GameController").GetComponent<MenuController>();
		return menu.OnPurchaseSuccess(e.purchasedProduct.definition.id);
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) {
		Log.p("課金失敗 " + reason);
		Sound.Instance.PlaySE("error");
	}
}
