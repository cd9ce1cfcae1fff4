using UnityEngine;

/// <summary>
/// Holds the object that occupies this circle; the quiz keeps its own occupant array.
/// </summary>
public class SpaceComparisonPlacementCircle : MonoBehaviour {
	public GameObject occupent;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
