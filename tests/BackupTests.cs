/*
 * Plays the save backup and restore flow against a local backup server: the menu's upload, the
 * title's download with its key fields, the start-up downNum check and the device key check. Every
 * HttpClient made after the constructor goes through a proxy on the port BackupServer.Start
 * returns, so requests to the fixed address reach that local server. UploadNewSave and Get talk to
 * the server directly to set up or inspect its state, while Title and Menu load scenes and drive
 * the controllers by SendMessage. Until keeps running frames because uploads and downloads only
 * finish some frames after they start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using UnityEngine;
using Xunit;

public class BackupTests : IDisposable {
	const string url = "http://203.0.113.10/slash/ES2.php";
	int port;

	/// <summary>
	/// xUnit builds a new instance for each fact, so every test starts from a fresh save with an
	/// empty levelStatus, its own server and the proxy pointing at it, and Dispose stops that
	/// server afterwards.
	/// </summary>
	public BackupTests(){
		SceneTests.Fresh();
		M.levelStatus = string.Empty;
		port = BackupServer.Start();
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
	}

	public void Dispose(){
		BackupServer.Stop();
	}

	// runs frames until cond holds or 5 s of real time passed
	static bool Until(Func<bool> cond, int ms = 5000){
		Stopwatch w = Stopwatch.StartNew();
		while(!cond() && w.ElapsedMilliseconds < ms) Host.Frames(1);
		// The condition is checked once more after the loop, so the answer is false only when it
		// still fails at the deadline; ms limits real time, not game time.
		return cond();
	}

	static string Get(string query){
		// Result blocks until the reply arrives; a failed request throws here and fails the test.
		using(HttpClient c = new HttpClient()) return c.GetStringAsync(url + query).Result;
	}

	// a first launch's save (with key, if given, as its phone's key), uploaded straight to the server; answers its backup id
	static string UploadNewSave(string key = null){
		Host.LoadScene("menu");
		Host.Frames(2);
		// Saving the key before the upload puts it into the file that is sent, so a later download
		// brings that key along.
		if(key != null) M.Save("Key", key);
		using(HttpClient c = new HttpClient()){
			// The save file's raw bytes are posted with an empty webfilename; the reply must be a
			// JSON object whose filename is a string, or the cast throws.
			string r = c.PostAsync(url + "?webfilename=", new ByteArrayContent(File.ReadAllBytes(Application.persistentDataPath + "/" + M.saveFile))).Result.Content.ReadAsStringAsync().Result;
			return (string)((Dictionary<string, object>)MiniJSON.Json.Deserialize(r))["filename"];
		}
	}

	static MenuController Menu(){
		Host.LoadScene("menu");
		Host.Frames(2);
		return UnityEngine.Object.FindObjectOfType<MenuController>();
	}

	[Fact]
	public void UploadSaveDataShowsAndSavesTheBackupId(){
		MenuController menu = Menu();
		UnityEngine.UI.Text backupText = menu.transform.root.Find("CanvasPopup/settingPanel/backupText").GetComponent<UnityEngine.UI.Text>();
		menu.SendMessage("UploadSaveData");
		// UploadSaveData answers only after the request completes, so frames run until backupID
		// has been saved.
		Assert.True(Until(() => M.Exists("backupID")));
		string id = M.Load<string>("backupID");
		// The id is three groups of four capital letters or digits joined by dashes.
		Assert.Matches("^[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$", id);
		Assert.Equal(M.Str("バックアップID") + " : " + id + "\n" + M.Str("バックアップ注意"), backupText.text);
		// A save that was only uploaded has been downloaded 0 times.
		Assert.Equal("0", Get("?filename=" + id + "&mode=downNum"));

		// With the server stopped, the second upload fails: the panel shows error00 and the error
		// sound plays. Dispose calls Stop again at the end.
		BackupServer.Stop();
		menu.SendMessage("UploadSaveData");
		Assert.True(Until(() => backupText.text != string.Empty));
		Assert.Equal(M.Str("error00"), backupText.text);
		Assert.Contains("error", AudioSource.played);
		Assert.Empty(Host.Errors);
	}

	/// <summary>
	/// The download panel is given 1 s to open before the key is typed. The key is split at each
	/// dash, so a key with fewer than two dashes throws at k[1] or k[2].
	/// </summary>
	TitleController Title(string key){
		Host.LoadScene("title");
		Host.Frames(2);
		TitleController title = UnityEngine.Object.FindObjectOfType<TitleController>();
		title.SendMessage("OpenDownloadPanel");
		Host.Seconds(1);
		string[] k = key.Split('-');
		title.downloadKey1.text = k[0];
		title.downloadKey2.text = k[1];
		title.downloadKey3.text = k[2];
		title.SendMessage("DownloadSaveData");
		return title;
	}

	[Fact]
	public void DownloadSaveDataReplacesTheSave(){
		string id = UploadNewSave("0000000000000000");
		// A new empty data folder stands for another phone: the marker proves that the download
		// replaces the whole local save.
		Host.PersistentDataPath = Directory.CreateTempSubdirectory("game").FullName;
		M.Save("marker", "local");
		TitleController title = Title(id);
		Assert.True(Until(() => !title.downloadPanel.activeSelf));
		Assert.False(M.Exists("marker"));
		Assert.Equal(1, M.Load<int>("downNum"));
		Assert.Equal(id, M.Load<string>("backupID"));
		Assert.True(M.Exists("bag"));
		Assert.Equal("1", Get("?filename=" + id + "&mode=downNum"));
		// After the download, Key holds this device's id rather than the uploaded
		// 0000000000000000.
		Assert.Equal(M.GetDeviceID(), M.Load<string>("Key"));
		// The menu still loads after the restore, so the device key check passes.
		Assert.NotNull(Menu());
		Assert.False(Host.QuitRequested);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AKeyNot4LongMarksItsFieldAndSendsNothing(){
		string id = UploadNewSave();
		// With id ABCD-EFGH-IJKL this types AB-EFGH-IJKL, so only the first field is two
		// characters long.
		TitleController title = Title("AB" + id.Substring(4));
		Host.Seconds(1);
		Assert.Equal(new Color(1, 0.5f, 0.5f), title.downloadKey1.colors.normalColor);
		Assert.Equal(new Color(1, 1, 1), title.downloadKey2.colors.normalColor);
		Assert.True(title.downloadPanel.activeSelf);
		// A downNum that is still 0 shows that no download reached the server.
		Assert.Equal("0", Get("?filename=" + id + "&mode=downNum"));
	}

	[Fact]
	public void AnUnknownIdShowsTheServersResult(){
		// No save was uploaded under this id, so the server answers notFound and the panel stays
		// open.
		TitleController title = Title("ZZZZ-ZZZZ-ZZZZ");
		Assert.True(Until(() => title.resultText.text != string.Empty));
		Assert.Equal(M.Str("notFound"), title.resultText.text);
		Assert.True(title.downloadPanel.activeSelf);
	}

	[Fact]
	public void DownloadWithTheServerDownShowsError00(){
		BackupServer.Stop();
		TitleController title = Title("ABCD-EFGH-IJKL");
		Assert.True(Until(() => title.resultText.text != string.Empty));
		Assert.Equal(M.Str("error00"), title.resultText.text);
		Assert.Contains("error", AudioSource.played);
	}

	[Fact]
	public void MenuStartChecksDownNum(){
		M.Save("backupID", UploadNewSave());
		Menu();
		// Until with a condition that never holds just runs frames for 1 s, giving the start-up
		// check time to answer.
		Until(() => false, 1000);
		Assert.Equal(string.Empty, M.levelStatus);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<MenuController>());

		// A download made straight to the server raises that id's downNum on the server only, so
		// the next menu start sends the player to the title with the downNum error.
		Get("?filename=" + M.Load<string>("backupID") + "&mode=download");
		Menu();
		Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<TitleController>() != null));
		Host.Frames(2);
		Assert.Equal(M.Str("downNumエラー"), UnityEngine.Object.FindObjectOfType<TitleController>().errorText.text);
	}

	[Fact]
	public void ASaveOfAnotherDeviceQuitsAtTheMenu(){
		Menu();
		Assert.False(Host.QuitRequested);
		// Once a different Key is saved, the next menu load asks the host to quit.
		M.Save("Key", "0000000000000000");
		Menu();
		Assert.True(Host.QuitRequested);
	}
}
