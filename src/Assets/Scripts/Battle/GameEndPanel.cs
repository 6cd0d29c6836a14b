using UnityEngine;
using UnityEngine.UI;

/// クエスト終了パネル。報酬とドロップ装備、スタミナ、次のステージ・リトライボタン
public class GameEndPanel : MonoBehaviour {

	public Text moneyText;
	public Text expText;
	public Text diamondText;
	public Text staminaText;
	public GearItem gearItem;
	public Selectable nextButton;
	public Selectable retryButton;

	int money, exp, diamond;
	BagGear gear;
	Master.QUEST quest;
	bool cleared;

	public void SetReward(int money, int exp, int diamond, BagGear gear, Master.QUEST quest) {
		this.money = money;
		this.exp = exp;
		this.diamond = diamond;
		this.gear = gear;
		this.quest = quest;
	}

	public void ShowReward(bool cleared) {
		this.cleared = cleared;
		moneyText.text = "+" + money;
		expText.text = "+" + exp;
		diamondText.text = "+" + diamond;
		// SetData still runs with a null gear; the item is only hidden.
		gearItem.gameObject.SetActive(gear != null);
		gearItem.SetData(gear);
		UpdatePanel();
	}

	// スタミナ表示とボタン（動画広告でスタミナが増えたときも）
	public void UpdatePanel() {
		PlayerStatus status = M.Load<PlayerStatus>("playerStatus");
		staminaText.text = status.StaminaString();
		// Next is the following entry in master order; on the last quest it is null and Next stays
		// disabled.
		int index = M.master.quest.FindIndex(d => d.id == quest.id);
		Master.QUEST next = index + 1 < M.master.quest.Count ? M.master.quest[index + 1] : null;
		// Next needs a clear and enough stamina for that quest; retry only needs stamina for this
		// one.
		nextButton.interactable = cleared && next != null && status.stamina >= next.stamina;
		retryButton.interactable = status.stamina >= quest.stamina;
	}
}
