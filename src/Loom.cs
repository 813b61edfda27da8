using UnityEngine;

/// <summary>
/// Start and Update are empty; attaching this component changes nothing.
/// </summary>
public class Loom : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
