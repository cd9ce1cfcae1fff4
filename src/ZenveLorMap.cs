/*
 * Builds tappable markers from the child locations and tracks the selected one. It animates the
 * map and the plane between the zoomed-out overview and a destination. SetupMap needs scene
 * assigned first, since SelectDestination reads its CurrentState. Pan coroutines and mouse drags
 * write MapScale, PlaneScale, PlaneHeight and the local position, and LateUpdate applies them to
 * the map and plane. Drags also steer a target heading that the plane turns toward each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ZenveLorMap : MonoBehaviour {
	public ZenveLorScene scene;
	public GameObject destinationPrefabGO;
	
	public float minMapScale = 8f;
	public float maxMapScale = 16f;
	public float minPlaneScale = 0.5f;
	public float maxPlaneScale = 2.5f;
	public float planeHeightAtDestination;
	public float planeHeightFlying = -0.2f;
	private bool newClick;
	
	private bool dragging;
	
	private bool allowDragging;
	
	private List<ZenveLorDestination> destinations = new List<ZenveLorDestination>();
	
	public ZenveLorDestination SelectedDestination { get; private set; }
	
	public float MapScale { get; private set; }
	public float PlaneScale { get; private set; }
	public float PlaneHeight { get; private set; }

	public Vector3 targetPosition = Vector3.zero;
	public Vector3 dragOffset = Vector3.zero;

	public bool atDestination;
	public string currentDestinationName = string.Empty;

	public bool showDestinationPics;
	
	/// <summary>
	/// Clearing dragging ends any drag in progress, so a fresh mouse press is needed once dragging
	/// is allowed again.
	/// </summary>
	public void AllowDragging(bool allow)
	{
		allowDragging = allow;
		dragging = false;
	}

	
	public void SetupMap() {
		ZenveLorDestinationLocation[] locations = GetComponentsInChildren<ZenveLorDestinationLocation>();
		Debug.Log("Found " + locations.Length + " locations");
		foreach (ZenveLorDestinationLocation t in locations) {
			// Empties the location first so the new marker is its only child.
			Utility.DestroyAllChildren(t.transform);
			// add the destination marker
			GameObject mkr = (GameObject)Object.Instantiate(destinationPrefabGO);
			mkr.name = "Destination Marker: " + t.DestinationName;
			mkr.transform.parent = t.transform;
			mkr.transform.localPosition = Vector3.zero;
			mkr.transform.localRotation = Quaternion.identity;
			mkr.transform.localScale = Vector3.one;
			ZenveLorDestination dest = mkr.GetComponent<ZenveLorDestination>();
			destinations.Add(dest);
			dest.location = t;
			dest.OnTap += OnDestinationTapped;
		}
		
		// Clears every highlight and notifies the scene, but only while the scene is in
		// UserSelectingDestination.
		SelectDestination(null);

		
		// Starts zoomed out with the plane at full size; PlaneHeight stays 0 until a pan writes
		// it.
		MapScale = minMapScale;
		PlaneScale = maxPlaneScale;
		
		
	}
	
	void OnDestinationTapped(ZenveLorDestination dest)
	{
		Debug.Log("User tapped: " + dest.location.DestinationName);
		SelectDestination(dest);
	}


	/// <summary>
	/// Duration is the selected marker's distance from the world origin divided by 0.2, with a
	/// minimum of 2 s. A marker 0.3 away gives 1.5 s, raised to 2, while one 1.0 away gives 5 s.
	/// Meanwhile the map grows to maxMapScale, the plane shrinks and moves to its destination
	/// height, and the map slides toward the location scaled by the current MapScale.
	/// </summary>
	public IEnumerator PanToSelectedDestination() {
		if (SelectedDestination == null) {
			yield break;
		}

		Vector3 destPoint = SelectedDestination.transform.position;
		float destDistance = destPoint.magnitude;
		movementTime = destDistance / 0.2f;
		if (movementTime < 2f) {
			movementTime = 2f;
		}

		elapsedTime = 0f;
		startPos = transform.localPosition;
		
		// Because the test is <=, the last pass can run with t clamped to 1, so the final values
		// match the end of each curve.
		while (elapsedTime <= movementTime) {
			float t = Mathf.Clamp01(elapsedTime / movementTime);
			MapScale = Mathf.Lerp(minMapScale, maxMapScale, t);
			PlaneScale = Mathf.Lerp(minPlaneScale, maxPlaneScale, 1.0f - t);
			PlaneHeight = Mathf.Lerp(planeHeightFlying, planeHeightAtDestination, t);
			// Recomputed every frame because MapScale changes during the pan.
			Vector3 tp = SelectedDestination.location.transform.localPosition * MapScale;
			targetPosition = new Vector3(tp.x, 0f, tp.z);
			transform.localPosition = Vector3.Lerp(startPos, targetPosition, t);
			
			elapsedTime +=  Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		
		atDestination = true;
		currentDestinationName = SelectedDestination.location.DestinationName;
		
	}
	
	/// <summary>
	/// Clears the arrival flag and name first, even when nothing is selected. It then runs the
	/// arrival curves backwards over a fixed 1.5 s and snaps to the minimum scale at the end.
	/// </summary>
	public IEnumerator PanFromSelectedDestination() {
		atDestination = false;
		currentDestinationName = string.Empty;
		if (SelectedDestination == null) {
			yield break;
		}
		Vector3 destPoint = SelectedDestination.transform.position;
		float destDistance = destPoint.magnitude;
		movementTime = 1.5f;
		elapsedTime = 0f;
		startPos = transform.localPosition;
		
		while (elapsedTime <= movementTime) {
			float t = Mathf.Clamp01(elapsedTime / movementTime);
			MapScale = Mathf.Lerp(minMapScale, maxMapScale, 1.0f - t);
			PlaneScale = Mathf.Lerp(minPlaneScale, maxPlaneScale, t);
			PlaneHeight = Mathf.Lerp(planeHeightFlying, planeHeightAtDestination, 1.0f - t);
			Vector3 tp = SelectedDestination.location.transform.localPosition * MapScale;
			targetPosition = new Vector3(tp.x, 0f, tp.z);
			transform.localPosition = Vector3.Lerp(startPos, targetPosition, t);
			
			elapsedTime +=  Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		
		MapScale = minMapScale;
		transform.localPosition = SelectedDestination.location.transform.localPosition * MapScale;
		
		
	}
	
	float movementTime = 0f;
	float elapsedTime = 0f;
	Vector3 startPos = Vector3.zero;
	
	/// <summary>
	/// Ignored outside UserSelectingDestination, so taps during travel or at a destination change
	/// nothing; null deselects every marker. The scene is notified on each accepted call, even if
	/// the selection is unchanged.
	/// </summary>
	public void SelectDestination(ZenveLorDestination dest) {
		if (scene.CurrentState != ZenveLorScene.InteractionState.UserSelectingDestination) {
			return;
		}
		SelectedDestination = dest;
		foreach (ZenveLorDestination d in destinations) {
			d.SetSelected(d == SelectedDestination);
		}
		scene.OnDestinationSelected();
	}
	
	private Vector3 planeHeading = Vector3.forward;
	private Vector3 targetPlaneHeading = Vector3.forward;
	void Update() {
		
		if (scene == null) {
			return;
		}
		
		// the plane heading is the direction the plane is actually flying towards
		// the target plane heading is changed by the user's drags, and the plane heading turns towards it
		
		planeHeading = Vector3.RotateTowards(planeHeading, targetPlaneHeading, Time.deltaTime * planeCourseChangeSpeed, Time.deltaTime * 5f);
		
		scene.plane.transform.rotation = Quaternion.LookRotation(planeHeading.normalized) * Quaternion.Euler(0f, 90f, 0f);
		
		if (allowDragging && dragging) {
		RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			// this could hit anything that's under a mouse so we need to check that it's the map plane itself that's been clicked
			if (Physics.Raycast(ray, out hit, 100f) && hit.collider.gameObject == gameObject) {
				// snap to where the mouse is
				if (hit.point.magnitude < 1f) {
					if (newClick) {
						dragOffset = hit.point - transform.position;	// so if the player nabs the map between (0,0,0) and (0,0,-1) they don't just skip the map to (0,0,0)
						newClick = false;
						lastHitPoint = hit.point; // initialize this along with the offset
					}
					
					Vector3 adjustedPosition = hit.point - dragOffset;
					// Converts to parent space and clamps with the bound fields, so by default x
					// stays within ±2, z within ±3 and y is held at 0.
					Vector3 currentLocalPos = transform.parent.InverseTransformPoint(adjustedPosition);
					transform.localPosition = new Vector3(Mathf.Clamp(currentLocalPos.x, minXBound, maxXBound), 0f, Mathf.Clamp(currentLocalPos.z, minZBound, maxZBound));
					
						// see how mouse pos has changed between calls and manipulate targetPlaneHeading to have a similar amount/direction/variance of
						// changes
						if (hit.point != lastHitPoint) {
							// The heading is pushed against the drag by a quarter unit and
							// renormalised, so dragging toward +x tilts it toward -x.
							targetPlaneHeading += (lastHitPoint - hit.point).normalized * 0.25f;
							targetPlaneHeading.Normalize();
							lastHitPoint = hit.point;
						}
				}
			}
		}
	}
	public float minXBound = -2f;
	public float maxXBound = 2f;
	public float minZBound = -3f;
	public float maxZBound = 3f;
	public float planeCourseChangeSpeed = 0.1f;
	Vector3 lastHitPoint;
	
	/// <summary>
	/// Applies the values written by Update and the pan coroutines, so map scale, plane scale and
	/// plane height follow them.
	/// </summary>
	void LateUpdate() {

		transform.localScale = Vector3.one * MapScale;

		if (scene != null) {
			scene.plane.SetPlaneScale(PlaneScale);
			scene.plane.transform.localPosition = new Vector3(0f, PlaneHeight, 0f);
		}

		
	}
	
	/// <summary>
	/// Marks a new press so the next dragged frame records the grab offset instead of jumping the
	/// map.
	/// </summary>
	void OnMouseDown() {
		newClick = true;
		dragging = true;
	}
	
	void OnMouseUp() {
		dragging = false;
	}
}
