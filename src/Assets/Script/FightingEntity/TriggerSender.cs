/*
 * Forwards each 2D trigger enter and stay on this object to the parent CharacterImpl's
 * OnChildTrigger, passing this GameObject and the other collider.
 */
using UnityEngine;

public class TriggerSender : MonoBehaviour {
	
	CharacterImpl parent;
	
	void Start () {
		parent = GetComponentInParent<CharacterImpl>();
	}
	
	void Update () {
	
	}
	
	void OnTriggerEnter2D(Collider2D other){
		OnTriggerStay2D(other);
	}
	
	void OnTriggerStay2D(Collider2D other){
		parent.OnChildTrigger(gameObject, other);
	}
}
