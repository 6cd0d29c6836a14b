/// <summary>
/// Runs an action on a System.Timers.Timer, either every delay or once. Elapsed fires on a
/// thread-pool thread, not on Unity's main thread. Disposing the returned timer stops it.
/// </summary>
public static class EasyTimer {
	public static System.IDisposable SetInterval(System.Action method, int delayInMilliseconds) {
		System.Timers.Timer timer = new System.Timers.Timer(delayInMilliseconds);
		timer.Elapsed += (source, e) => {
			method();
		};
		timer.Enabled = true;
		timer.Start();
		return timer;
	}
	
	public static System.IDisposable SetTimeout(System.Action method, int delayInMilliseconds) {
		System.Timers.Timer timer = new System.Timers.Timer(delayInMilliseconds);
		timer.Elapsed += (source, e) => {
			method();
		};
		timer.AutoReset = false;
		timer.Enabled = true;
		timer.Start();
		return timer;
	}
}
