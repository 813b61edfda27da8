using System;
using System.Globalization;

namespace PClient
{
	/// <summary>
	/// Server time.
	/// </summary>
	public class ServerTime
	{
		// instance
		private static readonly ServerTime instance = new ServerTime();
		public static ServerTime Instance
		{
			get { return instance; }
		}

		private ServerTime()
		{
			OnUpdate();
		}

		/// <summary>
		/// The current UTC week as year and ISO week number, for example "2026-W50".
		/// </summary>
		public string WeekString { get; private set; }

		/// <summary>
		/// Raises the update event.
		/// </summary>
		public void OnUpdate()
		{
			DateTime now = DateTime.UtcNow;
			WeekString = string.Format("{0}-W{1:D2}", ISOWeek.GetYear(now), ISOWeek.GetWeekOfYear(now));
		}
	}
}
