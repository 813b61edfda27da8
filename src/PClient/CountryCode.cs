using UnityEngine;
using System.Text.Json;
using System.Threading;

namespace PClient
{
	/// <summary>
	/// The player's country code, asked once of the IP services and kept in PlayerPrefs.
	/// </summary>
	public class CountryCode
	{
		public delegate void OnGetCountryCodeEvent(string countryCode);

		public OnGetCountryCodeEvent onGetCountryCode;

		private bool requested = false;

		// Set by the request, fired on the main thread by OnUpdate.
		private string received = null;

		// instance
		private static CountryCode instance;
		public static CountryCode Instance
		{
			get {
				if (instance == null) {
					instance = new CountryCode();
				}
				return instance;
			}
		}

		/// <summary>
		/// Empty until the code is first known.
		/// </summary>
		public string Country_Code
		{
			get { return PlayerPrefs.GetString("CountryCode", string.Empty); }
		}

		/// <summary>
		/// Asks the IP address, then its country, on the first call; fires onGetCountryCode once it is known.
		/// </summary>
		public void OnUpdate()
		{
			if (!requested) {
				requested = true;
				ParseController controller = ParseController.Instance;
				controller.StartCoroutine(controller.RequestIpAddress(ip =>
					controller.StartCoroutine(controller.RequestCountryCode(ip, OnCountryAnswer))));
			}

			string code = Interlocked.Exchange(ref received, null);
			if (code != null && onGetCountryCode != null) {
				onGetCountryCode(code);
			}
		}

		private void OnCountryAnswer(string json)
		{
			string code = JsonDocument.Parse(json).RootElement.GetProperty("country_code").GetString();
			PlayerPrefs.SetString("CountryCode", code);
			received = code;
		}
	}
}
