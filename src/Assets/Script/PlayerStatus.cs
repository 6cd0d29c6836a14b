/*
 * Computes the player's ten stats from fixed base values, body-skill levels and worn gear, and
 * keeps a stamina count that refills with real time. UpdateStatus rebuilds every stat from
 * scratch. Setting a gear slot reruns it, but a change to hpLv, atkLv or defLv needs an explicit
 * call. Stamina is baseStamina plus the whole recovery steps since staminaTime, and Settle folds
 * those steps in before UseStamina or AddStamina changes it.
 */
using System;
using System.Collections.Generic;

/// プレイヤーのステータス。基本値＋肉体スキル＋装備で計算、スタミナは時間で回復
[Serializable]
public class PlayerStatus : CharacterStatus {

	// 基本値 hp, atk, def, power, hit, avoid, cri, criD, speed, input
	static readonly string[] types = { "hp", "atk", "def", "power", "hit", "avoid", "cri", "criD", "speed", "input" };
	/// <summary>
	/// Same order as types; Add and UpdateStatus index both arrays by position.
	/// </summary>
	static readonly int[] baseValues = { 300, 30, 10, 100, 900, 0, 50, 150, 1000, 40 };

	public int hpLv;
	public int atkLv;
	public int defLv;
	public int exp;
	public int money;
	public int diamond;
	public List<int> attackIdList = new List<int>();
	public Dictionary<int, int> attackLVList = new Dictionary<int, int>();

	// スタミナ　staminaTimeから staminaRecoverySeconds ごとに1回復
	public int baseStamina;
	public long staminaTime;

	BagGear _weapon, _armor, _shield, _wing;
	public BagGear weapon { get { return _weapon; } set { _weapon = value; UpdateStatus(); } }
	public BagGear armor { get { return _armor; } set { _armor = value; UpdateStatus(); } }
	public BagGear shield { get { return _shield; } set { _shield = value; UpdateStatus(); } }
	public BagGear wing { get { return _wing; } set { _wing = value; UpdateStatus(); } }

	public PlayerStatus() {
		baseStamina = M.maxStamina;
		staminaTime = DateTime.UtcNow.Ticks;
		bodyPower = 100;
		UpdateStatus();
	}

	public string weaponId() { return _weapon == null ? string.Empty : _weapon.id; }
	public string armorId() { return _armor == null ? string.Empty : _armor.id; }
	public string shieldId() { return _shield == null ? string.Empty : _shield.id; }
	public string wingId() { return _wing == null ? string.Empty : _wing.id; }

	public void UpdateStatus() {
		int[] v = (int[])baseValues.Clone();
		v[0] += BodySkill("hp", hpLv);
		v[1] += BodySkill("atk", atkLv);
		v[2] += BodySkill("def", defLv);
		foreach (BagGear g in new BagGear[] { _weapon, _armor, _shield, _wing }) {
			if (g == null) continue;
			v[1] += g.atk;
			v[2] += g.def;
			// Type and value lists share indexes; a type not in types adds nothing.
			for (int i = 0; i < g.addType.Count; i++) Add(v, g.addType[i], g.addValue[i]);
			for (int i = 0; i < g.fixType.Count; i++) Add(v, g.fixType[i], g.fixValue[i]);
		}
		hp = v[0]; atk = v[1]; def = v[2]; power = v[3]; hit = v[4];
		avoid = v[5]; cri = v[6]; criD = v[7]; speed = v[8]; input = v[9];
	}

	static int BodySkill(string type, int lv) {
		// No row for the type and level adds 0.
		Master.BODYSKILL row = M.master.bodySkill.Find(d => d.type == type && d.lv == lv);
		return row == null ? 0 : row.value;
	}

	static void Add(int[] v, string type, int value) {
		int i = Array.IndexOf(types, type);
		if (i >= 0) v[i] += value;
	}

	static long Step { get { return M.staminaRecoverySeconds * TimeSpan.TicksPerSecond; } }

	public int stamina {
		get {
			// At or above the cap, for example after AddStamina, the stored value is returned and
			// does not grow.
			if (baseStamina >= M.maxStamina) return baseStamina;
			// With a 300-second step, baseStamina 5 and 1000 s since staminaTime, this gives 5 + 3
			// = 8, capped at M.maxStamina.
			return (int)Math.Min(M.maxStamina, baseStamina + (DateTime.UtcNow.Ticks - staminaTime) / Step);
		}
	}

	// 回復分をbaseStaminaに入れる。次の1回復までの経過時間は残す
	void Settle() {
		long now = DateTime.UtcNow.Ticks;
		long n = (now - staminaTime) / Step;
		if (baseStamina + n >= M.maxStamina) {
			// When stamina is full, the timer restarts at now, so after spending, the first point
			// comes back a whole step later.
			baseStamina = Math.Max(baseStamina, M.maxStamina);
			staminaTime = now;
		} else {
			baseStamina += (int)n;
			staminaTime += n * Step;
		}
	}

	public void UseStamina(int value) {
		Settle();
		baseStamina -= value;
	}

	public void AddStamina(int value) {
		Settle();
		baseStamina += value;
	}

	public string StaminaString() {
		int s = stamina;
		if (s >= M.maxStamina) return s.ToString();
		// This is the time to the next point. With a 300-second step and 1000 s elapsed it is 300
		// - 100 = 200 s, shown as 3:20.
		long rest = (Step - (DateTime.UtcNow.Ticks - staminaTime) % Step) / TimeSpan.TicksPerSecond;
		return s + "  " + rest / 60 + ":" + (rest % 60).ToString("00");
	}
}
