/*
 * On a mouse press, waits 0.4 seconds and then instantiates effectToPlay at effectPos, rotated
 * effectAngle degrees about x.
 */
using UnityEngine;
using System.Collections;

public class Button : MonoBehaviour {
	
	public Transform effectToPlay;
	public Vector3 effectPos;
	public float effectAngle;
	
	void OnMouseDown() {
		StartCoroutine (PlayEffect());
	}
	IEnumerator PlayEffect() {
		yield return(new WaitForSeconds(0.4f));
		Transform effect = Instantiate(effectToPlay, effectPos , Quaternion.Euler(effectAngle, 0, 0)) as Transform;
	}
}
