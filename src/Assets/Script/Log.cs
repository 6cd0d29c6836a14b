/// ログ出力。Assets.Script.Debug.Logと同じロガー（名前が2つ）
public static class Log {
	/// <summary>
	/// Passes the message object through unchanged.
	/// </summary>
	public static void p(object message) {
		Assets.Script.Debug.Log(message);
	}
}
