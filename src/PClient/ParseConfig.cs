/*
 * Supplies a per-device identifier: the first call stores the device's unique identifier in
 * PlayerPrefs, and later calls return that stored value, which PUser saves and queries as the
 * user's UID.
 */
using UnityEngine;
using System;

namespace PClient
{
	/// <summary>
	/// Parse config.
	/// </summary>
    public class ParseConfig
    {
		// instance
        private static readonly ParseConfig instance = new ParseConfig();
        public static ParseConfig Instance
        {
            get { return instance; }
        }
		
		/// <summary>
		/// Gets the uip.
		/// </summary>
		/// <returns>The UID.</returns>
        public string GetUID()
        {
            string uid = PlayerPrefs.GetString("ParseConfigUID", "default");
            // "default" is the fallback that means no UID has been stored yet.
            if (uid.Equals("default")) 
			{
		        uid = SystemInfo.deviceUniqueIdentifier;
				PlayerPrefs.SetString("ParseConfigUID", uid);
			}
			return uid;
        }
    }
	
}
