/*
 * Names a map location; the map places a marker under each one.
 */
using UnityEngine;

public class ZenveLorDestinationLocation : MonoBehaviour {
	public string DestinationName;

	void Start () {
	
	}
	
	void Update () {
	
	}
}
