using UnityEngine;
using Parse;

namespace PClient
{
	/// <summary>
	/// Holds no state; the constructor does nothing.
	/// </summary>
	public class PObject {

		// Use this for initialization
		public PObject () {
		
		}
	}
}
