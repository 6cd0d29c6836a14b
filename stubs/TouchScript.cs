// Stand-in for the TouchScript library's gestures (no touch screen here: the host raises them).
using System;
using UnityEngine;

namespace TouchScript.Gestures {
	public class TapGesture : MonoBehaviour {
		public event EventHandler<EventArgs> Tapped;
		public void RaiseTapped() {
			try {
				if(Tapped != null) Tapped(this, EventArgs.Empty);
			} catch(Exception e) {
				Debug.LogException(e);
			}
		}
	}

	public class FlickGesture : MonoBehaviour {
		public event EventHandler<EventArgs> Flicked;
		public Vector2 ScreenFlickVector { get; private set; }
		public void RaiseFlicked(Vector2 v) {
			ScreenFlickVector = v;
			try {
				if(Flicked != null) Flicked(this, EventArgs.Empty);
			} catch(Exception e) {
				Debug.LogException(e);
			}
		}
	}
}
