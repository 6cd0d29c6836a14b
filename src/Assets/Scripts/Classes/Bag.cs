/*
 * Holds the player's inventory: gear lists for weapon, armor, shield and wing slots, plus a list
 * of unit ids.
 */
using UnityEngine;
using System.Collections.Generic;


public class Bag : ScriptableObject {

	public List<BagGear> weapon = new List<BagGear>();
	public List<BagGear> armor = new List<BagGear>();
	public List<BagGear> shield = new List<BagGear>();
	public List<BagGear> wing = new List<BagGear>();
	public List<int> unit = new List<int>();
}

[System.Serializable]
public class BagGear {
	public string id = string.Empty;
	public int baseId;
	public float plus;
	public string texture = string.Empty;
	public int baseAtk;
	public int baseDef;

	public int atk {
		// The plus value is truncated and then applied both as a percentage and as a flat bonus.
		// For baseAtk 50 and plus 3.7: 50*103/100 = 51 in integer math, plus 3 gives 54.
		get { return baseAtk * (100 + (int)plus) / 100 + (int)plus; }
		// The setter is empty, so assigning atk or def has no effect; change baseAtk, baseDef or
		// plus instead.
		private set {}
	}
	public int def {
		get { return baseDef * (100 + (int)plus) / 100 + (int)plus; }
		private set {}
	}

	public List<string> addType = new List<string>();
	public List<int> addValue = new List<int>();
	public List<string> fixType = new List<string>();
	public List<int> fixValue = new List<int>();
	public bool locked;

	public void CopyFrom(BagGear from) {
		this.id = from.id;
		this.baseId = from.baseId;
		this.plus = from.plus;
		this.texture = from.texture;
		this.baseAtk = from.baseAtk;
		this.baseDef = from.baseDef;
		// The lists are copied into new List instances, so later edits to either gear's lists do
		// not affect the other.
		this.addType = new List<string>(from.addType.ToArray());
		this.addValue = new List<int>(from.addValue.ToArray());
		this.fixType = new List<string>(from.fixType.ToArray());
		this.fixValue = new List<int>(from.fixValue.ToArray());
		this.locked = from.locked;
	}

}
