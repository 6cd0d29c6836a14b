using System.IO;
using TouchScript.Gestures;
using UnityEngine;
using Xunit;

// Each scene, built as the example builds it, loads and runs a few seconds with no error logged.
public class SceneTests {
	// A new world for a test: nothing loaded, a fresh save folder, the example's scenes registered.
	internal static void Fresh() {
		Host.Reset();
		Host.PersistentDataPath = Directory.CreateTempSubdirectory("game").FullName;
		Scenes.Register();
	}

	static void Run(string scene, float seconds) {
		Host.LoadScene(scene);
		Host.Seconds(seconds);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TitleRuns() {
		Fresh();
		Run("title", 3);
	}

	[Fact]
	public void MenuRunsOnAFirstLaunch() {
		Fresh();
		Run("menu", 3);
		Assert.True(M.Exists("playerStatus"));
	}

	[Fact]
	public void QuestRunsAfterTheMenu() {
		Fresh();
		Run("menu", 1);
		M.currentQuestID = M.master.quest[0].id;
		Run("quest", 2);
		GameObject.FindWithTag("GameController").SendMessage("CloseHowto");
		for (int i = 0; i < 8; i++) {
			Host.Seconds(1);
			Object.FindObjectOfType<TapGesture>().RaiseTapped();
		}
		Host.Seconds(2);
		Assert.Empty(Host.Errors);
	}
}
