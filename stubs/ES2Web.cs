// Stand-in for Easy Save 2's ES2Web (the asset is not available here): uploads a save file to the url.
using System.Collections;
using System.IO;
using UnityEngine;

public class ES2Web
{
	readonly string url;
	public bool isError;
	public string errorCode = "";
	public string error;
	public string text = "";

	public ES2Web(string url)
	{
		this.url = url;
	}

	public IEnumerator UploadFile(string file)
	{
		var www = new WWW(url, File.ReadAllBytes(Application.persistentDataPath + "/" + file));
		yield return www;
		text = www.text;
		error = www.error;
		isError = error != null;
		if (isError) errorCode = www.status == 0 ? "00" : www.status.ToString();
	}
}
