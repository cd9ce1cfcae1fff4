/*
 * Each frame the marker turns to face the main camera. It is hidden while too far from the origin,
 * and SetSelected tints it red when selected and white otherwise.
 */
using UnityEngine;

/// <summary>
/// Marker spawned for each location by ZenveLorMap.SetupMap. It raises OnTap when clicked.
/// </summary>
public class ZenveLorDestination : MonoBehaviour {
	ZenveLorScene scene;
	public ZenveLorDestinationLocation location;
	public Renderer markerRenderer;
	public GameObject markerGO;
	public GameObject dropShadowGO;
	public bool selected;
	public Vector3 targetPosition;
	public bool quizDoneThisActivation;
	public delegate void ZenveLorDestinationTapHandler(ZenveLorDestination dest);
	public event ZenveLorDestinationTapHandler OnTap;

	void Start () 
	{
		scene = (ZenveLorScene)GameObject.FindObjectOfType(typeof(ZenveLorScene));
	}
	
	void Update () 
	{
		if(markerGO != null)
		{
			if(Camera.main != null)
			{
				markerGO.transform.LookAt(Camera.main.transform, Vector3.up);
			}
			if(scene != null && transform != null)
			{
				// Distance is taken from the world origin, so markers that end up beyond
				// mapFadeDistance (0.75 by default) as the map moves or grows are hidden and lose
				// their collider, which stops them being tapped.
				bool shouldBeVisible = Vector3.Distance(transform.position, Vector3.zero) < scene.mapFadeDistance;
				markerGO.SetActive(shouldBeVisible);
				if(dropShadowGO != null)
				{
					dropShadowGO.SetActive(shouldBeVisible);
				}
				Collider coll = GetComponent<Collider>();
				if(coll != null)
				{
					coll.enabled = shouldBeVisible;
				}
			}
		}
	}

	void OnMouseDown() {
		if (OnTap != null) {
			OnTap(this);
		}
	}

	public void SetSelected(bool s) {
		selected = s;
		// Renderer.material gives this renderer its own material instance, so only this marker
		// changes colour.
		markerRenderer.material.color = s ? Color.red : Color.white;
	}
}
