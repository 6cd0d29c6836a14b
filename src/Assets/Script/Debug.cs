/*
 * Wraps UnityEngine.Debug so each message is prefixed with the frame count, and does nothing
 * outside development builds, as decided by isDebugBuild.
 */
using UnityEngine;

namespace Assets.Script
{
	public static class Debug
	{
		public static void Break()
		{
			if (IsEnable())
			{
				UnityEngine.Debug.Break();
			}
		}

		public static void Log(object message)
		{
			if (IsEnable())
			{
				// Example: message hit on frame 120 logs as 120 hit.
				UnityEngine.Debug.Log(Time.frameCount + " " + message);
			}
		}

		public static void Log(object message, UnityEngine.Object context)
		{
			if (IsEnable())
			{
				UnityEngine.Debug.Log(Time.frameCount + " " + message, context);
			}
		}

		public static void LogError(object message)
		{
			if (IsEnable())
			{
				UnityEngine.Debug.LogError(Time.frameCount + " " + message);
			}
		}

		private static bool IsEnable()
		{
			return UnityEngine.Debug.isDebugBuild;
		}
	}
}
