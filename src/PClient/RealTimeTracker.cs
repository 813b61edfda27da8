namespace PClient
{
	/// <summary>
	/// Real time tracker.
	/// </summary>
	public static class RealTimeTracker
	{
		/// <summary>
		/// Real seconds since the start.
		/// </summary>
		public static float time
		{
			get { return UnityEngine.Time.realtimeSinceStartup; }
		}
	}
}
