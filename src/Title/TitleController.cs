/*
 * Runs the title screen. Awake quits when Application.genuine is false, hides the download panel
 * and applies a stored language. Start limits autorotation to the two portrait orientations and
 * shows an error when the previous scene left a matching levelStatus. ChangeLevel clears that
 * status, stops the music, fades out and loads the "menu" scene. The download panel takes three
 * 4-character keys, requests the matching backup from the server, checks the JSON reply and writes
 * its hex-decoded data over the local save file before storing the download count, the backup id
 * and the device id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.IO;
using UnityEngine.UI;

public class TitleController : MonoBehaviour {

	public GameObject downloadPanel;
	public InputField downloadKey1;
	public InputField downloadKey2;
	public InputField downloadKey3;
	public Text resultText;
	public Text errorText;
	
	void Awake () {
		if(Application.genuine == false){
			Application.Quit();
		}
		downloadPanel.SetActive(false);
		if(M.Exists("lang")){
			M.ChangeLanguage(M.Load<string>("lang"));
		}
	}
	
	void Start () {
		Screen.orientation = ScreenOrientation.AutoRotation;
		Screen.autorotateToPortraitUpsideDown = true;
		Screen.autorotateToPortrait = true;
		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;

		if(M.levelStatus == "downNumError"){
			errorText.text = M.Str("downNumエラー");
		}
	}

	void Update () {
	}

	public void ChangeLevel() {
		M.levelStatus = string.Empty;
		Sound.Instance.StopBGM();
		StartCoroutine(ChangeLevelSub());
	}

	IEnumerator ChangeLevelSub(){
		// FadeOut returns its own duration, so the scene load waits exactly that long.
		float fadeTime = GameObject.Find("Fading").GetComponent<Fading>().FadeOut();
		yield return new WaitForSeconds(fadeTime);
		SceneManager.LoadScene("menu");
	}

	public void OpenDownloadPanel(){
		downloadPanel.SetActive(true);
		// Scale starts at zero so that iTween grows the panel to full size over half a second.
		downloadPanel.transform.SetLocalScale(0,0,1);
		iTween.ScaleTo(downloadPanel,Vector2.one,0.5f);
	}

	public void DownloadSaveData(){
		// ColorBlock is a struct, so both blocks are independent copies of key1's colors that
		// differ only in normalColor.
		ColorBlock blockNormal = downloadKey1.colors;
		blockNormal.normalColor = new Color(1,1,1);
		ColorBlock blockError = downloadKey1.colors;
		blockError.normalColor = new Color(1,0.5f,0.5f);
		// Each field is tinted red when its text is not exactly 4 characters, and any earlier red
		// tint is cleared once it is.
		downloadKey1.colors = (downloadKey1.text.Length!=4 ? blockError : blockNormal);
		downloadKey2.colors = (downloadKey2.text.Length!=4 ? blockError : blockNormal);
		downloadKey3.colors = (downloadKey3.text.Length!=4 ? blockError : blockNormal);

		if(downloadKey1.text.Length!=4 || downloadKey2.text.Length!=4 || downloadKey3.text.Length!=4){
			return;
		}

		resultText.text = string.Empty;
		// For keys "abcd", "efgh" and "ijkl", the backup id is "abcd-efgh-ijkl".
		StartCoroutine(DownloadSaveDataMain(downloadKey1.text+"-"+downloadKey2.text+"-"+downloadKey3.text));
	}

	IEnumerator DownloadSaveDataMain(string backupID){
		using(WWW www = new WWW(M.saveURL + "?filename=" + backupID + "&mode=download")){
			// Suspends the coroutine until the request finishes.
			yield return www;
			
			if(!string.IsNullOrEmpty(www.error)){
				// Connection failures show a fixed message key, and any other error text is passed
				// to M.Str as it is.
				if(www.error.Contains("Failed to connect to")){
					resultText.text = M.Str("error00");
				}else{
					resultText.text = M.Str(www.error);
				}
				Log.p("www Error:" + www.error);
				Sound.Instance.PlaySE("error");
				yield break;
			}

			// Replies shorter than 10 characters are shown as a download error together with the
			// reply text.
			if(www.text.Length < 10){
				resultText.text = M.Str("ダウンロードエラー"+www.text);
				Sound.Instance.PlaySE("error");
				yield break;
			}
			
			Dictionary<string,object> jsonDict = MiniJSON.Json.Deserialize(www.text) as Dictionary<string,object>;
			
			if(jsonDict == null || !jsonDict.ContainsKey("result") || jsonDict ["result"].ToString() != "ok"){
				// When result is missing or the reply is not a JSON object, a generic message is
				// shown, and otherwise the server's result string is.
				resultText.text = M.Str(jsonDict == null || !jsonDict.ContainsKey("result") ? "ダウンロードエラー" : jsonDict["result"].ToString());
				Sound.Instance.PlaySE("error");
				yield break;
			}
			
			// The hex string is turned into bytes and replaces the save file under
			// persistentDataPath.
			byte[] data = Lib.FromHexString(jsonDict["data"]as string);
			File.WriteAllBytes(Application.persistentDataPath + "/" + M.saveFile, data);
			// MiniJSON returns whole numbers boxed as long, so unboxing straight to int would
			// throw, which is why the value is unboxed to long first.
			M.Save("downNum", (int)(long)jsonDict["downNum"]);
			Log.p("downNum:" + M.Load<int>("downNum"));
			M.Save("backupID", backupID);
			M.Save("Key", M.GetDeviceID());
			Log.p("ダウンロード完了");
			Sound.Instance.PlaySE("download");
			// The panel closes and the title error clears only after a successful download.
			downloadPanel.SetActive(false);
			errorText.text = string.Empty;
		}
	}
}
