using System.IO;
using UnityEngine;

// The shared setup of the scene tests.
public class SceneTests {
	// A new world for a test: nothing loaded, a fresh save folder, the example's scenes registered.
	internal static void Fresh() {
		// Cleared before the new folder is set, so nothing from an earlier test remains.
		Host.Reset();
		Host.PersistentDataPath = Directory.CreateTempSubdirectory("game").FullName;
		Scenes.Register();
	}
}
