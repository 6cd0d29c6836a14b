// Stand-in for the phone's services (not available here): Android device id, SocialConnector, Unity Analytics, Unity Ads, Adfurikun ads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		static readonly string androidId = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id") : Environment.MachineName)), 0, 8);
		protected readonly string name;

		public AndroidJavaObject(string className)
		{
			name = className;
		}

		public T Call<T>(string method, params object[] args)
		{
			return Invoke<T>(method, args);
		}

		protected T Invoke<T>(string member, object[] args)
		{
			member = name + "." + member;
			// Only android_id is answered here, with 16 hex digits of a SHA-256 of the machine id
			// or name. Other calls throw unless an AndroidJavaObject is wanted, whereas Unity
			// calls into Java.
			if (member == "android.provider.Settings$Secure.getString" && "android_id".Equals(args[1])) return (T)(object)androidId;
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(member);
			throw new NotSupportedException("no such java member in the device stand-in: " + member);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public T GetStatic<T>(string field)
		{
			return Invoke<T>(field, null);
		}

		public T CallStatic<T>(string method, params object[] args)
		{
			return Invoke<T>(method, args);
		}
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Debug.Log("analytics " + customEventName + " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
			return AnalyticsResult.Ok;
		}
	}
}

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId)
		{
			// Always true here, and Show reports Finished at once; Unity Ads reports the real
			// state and result.
			return true;
		}

		public static void Show(string placementId, ShowOptions options)
		{
			Debug.Log("ad " + placementId + " shown, watched to the end");
			if (options.resultCallback != null) options.resultCallback(ShowResult.Finished);
		}
	}
}

public static class SocialConnector
{
	public static void Share(string text, string url, string textureUrl)
	{
		Host.Say("share " + text + " " + url + " " + textureUrl);
	}
}

public class AdfurikunUtility : MonoBehaviour
{
	public void showIntersAd(GameObject src, int index)
	{
		Debug.Log("adfurikun: no interstitial ad to show");
		src.SendMessage("AdfurikunIntersAdNotDisplayed", index);
	}
}

public class AdfurikunMovieRewardUtility : MonoBehaviour
{
	public enum ADF_MovieStatus { NotPrepared, PrepareSuccess, StartPlaying, FinishedPlaying, FailedPlaying, AdClose }

	GameObject src;

	public bool isPreparedMovieReward()
	{
		return false;
	}

	public void setMovieRewardSrcObject(GameObject obj)
	{
		src = obj;
	}

	public void playMovieReward()
	{
		if (src) src.SendMessage("MovieRewardCallback", new ArrayList { (int)ADF_MovieStatus.FailedPlaying, "", "" });
	}
}
