/*
 * Holds one attack's hit data, copied once by setData from the Master.ATTACK row and the
 * attacker's CharacterStatus. ChangeInterval scales the repeat interval by the attacker's speed,
 * and UniqueAttackIndex joins a per-attacker number with attackIndex.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// 1回の攻撃の当たり判定データ。ダメージ等はsetDataで攻撃者のステータスから計算
public class SlashData : MonoBehaviour {

	// 攻撃者ごとの番号（UniqueAttackIndex用）
	static ConditionalWeakTable<CharacterStatus, object> owners = new ConditionalWeakTable<CharacterStatus, object>();
	static int ownerCount = 0;

	[NonSerialized]
	public Master.ATTACK data;
	public int attackIndex;
	public int slashIndex;
	public int restHitNum;
	public float hitTime;
	public float interval;
	public float damage;
	public int atk;
	public int hit;
	public int cri;
	public float criDamage;
	public float power;
	int owner;

	public void setData(int attackIndex, Master.ATTACK attack, CharacterStatus status, string justMode, int comboCount) {
		data = attack;
		this.attackIndex = attackIndex;
		// A status gets the next counter value mod 20000 on first use and keeps it after that; the
		// weak table still lets the status be collected.
		owner = (int)owners.GetValue(status, s => ++ownerCount % 20000);
		restHitNum = attack.hitNum;
		hitTime = Time.time;
		ChangeInterval(attack.interval, status);
		// 攻撃力に対する％、ジャスト入力で1.5倍、コンボ1つで+2%（最大+60%）
		damage = status.atk * attack.damage / 100f
			* (string.IsNullOrEmpty(justMode) ? 1f : 1.5f)
			* (1f + Mathf.Min(comboCount, 30) * 0.02f);
		atk = status.atk;
		hit = status.hit + attack.hit;
		cri = status.cri;
		criDamage = status.criD / 100f;
		power = status.power * attack.power / 100f;
	}

	public void ChangeInterval(float value, CharacterStatus status) {
		interval = value / status.speedNormalized;
	}

	public int UniqueAttackIndex() {
		// owner stays below 20000, so the result fits an int; owner 3 with attackIndex 7 gives
		// 300007.
		return owner * 100000 + attackIndex % 100000;
	}
}
