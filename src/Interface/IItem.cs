using UnityEngine;

	/// <summary>このメニュー上、最小限の要素として機能するアイテムを表す</summary>
public interface IItem {
		/// <summary>アイテムを選択状態にする</summary>
		void ToggleSelection();

		/// <summary>PropertiesHolderの内容に準じてアイテムを更新</summary>
		void OnUpdateItem(object data);

		/// <summary>スクロールリストの内部処理で使用する、一意のアイテムIDを重複なしで設定する</summary>
        void SetItemIndex(int index);
}
