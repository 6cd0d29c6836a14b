// Stand-in for Unity's UnityEngine.ParticleSystem (nothing is drawn here: a plain record of playing or not).
namespace UnityEngine {
	public class ParticleSystem : Component {
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Plays no child systems, unlike Unity.
		/// </summary>
		public void Play() {
			isPlaying = true;
		}
		public void Stop() {
			isPlaying = false;
		}
	}
}
