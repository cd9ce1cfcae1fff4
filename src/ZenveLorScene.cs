/*
 * Coordinates the map flow as a four-state machine: selecting, travelling to, at, and leaving a
 * destination. Start finds the UI, plane and map and links each back to this scene, then sets up
 * the map and enables dragging. HandleUserGoAction advances from selecting, once a destination is
 * chosen, or from at-destination. The travel coroutines wait for the map's pan before switching
 * state and notifying the UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ZenveLorScene : MonoBehaviour {
	public ZenveLorSceneUI sceneUI;
	public ZenveLorMap map;
	public ZenveLorPlane plane;
	public AnimationCurve labelScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public float mapFadeDistance = 0.75f;

	public enum InteractionState
	{
		UserSelectingDestination,
		TransitioningToDestination,
		AtDestination,
		TransitioningFromDestination
	}

	public InteractionState CurrentState { get; private set; }

	IEnumerator Start () 
	{
		CurrentState = InteractionState.UserSelectingDestination;
		// Polls every 0.1 s until a scene UI exists; all later setup waits for it.
		while(sceneUI == null)
		{
			sceneUI = (ZenveLorSceneUI)GameObject.FindObjectOfType(typeof(ZenveLorSceneUI));
			yield return new WaitForSeconds(0.1f);
		}
		sceneUI.scene = this;
		plane = (ZenveLorPlane)GameObject.FindObjectOfType(typeof(ZenveLorPlane));
		plane.scene = this;
		map = (ZenveLorMap)GameObject.FindObjectOfType(typeof(ZenveLorMap));
		map.scene = this;
		// map.scene is set first because SetupMap calls SelectDestination, which reads
		// CurrentState.
		map.SetupMap();
		map.AllowDragging(true);
	}

	public void HandleUserGoAction()
	{
		// Go presses are ignored while travelling in either direction.
		switch(CurrentState)
		{
		case InteractionState.UserSelectingDestination:
			if(map.SelectedDestination != null)
			{
				GoToDestination();
			}
			break;
		case InteractionState.AtDestination:
			ExitDestination();
			break;
		}
	}
	
	public void GoToDestination() {
		StartCoroutine(DoArrival());
	}

	IEnumerator DoArrival()
	{
		CurrentState = InteractionState.TransitioningToDestination;
		map.AllowDragging(false);
		yield return StartCoroutine(map.PanToSelectedDestination());
		ArrivalComplete();
	}
	
	IEnumerator DoDeparture()
	{
		CurrentState = InteractionState.TransitioningFromDestination;
		yield return StartCoroutine(map.PanFromSelectedDestination());
		DepartureComplete();
	}
	
	public void ExitDestination() {
		map.showDestinationPics = false;
		StartCoroutine(DoDeparture());
	}

	public void ArrivalComplete()
	{
		CurrentState = InteractionState.AtDestination;
		sceneUI.OnArrivalComplete();
	}

	public void DepartureComplete()
	{
		// State is restored before SelectDestination(null), which would otherwise be ignored.
		CurrentState = InteractionState.UserSelectingDestination;
		map.AllowDragging(true);
		map.SelectDestination(null);
		sceneUI.OnDepartureComplete();
	}
	
	public void OnDestinationSelected() {
		sceneUI.OnDestinationSelected();
	}
	
	// Update is called once per frame
	void Update () {
	}

	public float GetLabelScaleForDistance(float distance)
	{
		// Distance 0 maps to curve input 1 and distance 3 or more to 0; with the default linear
		// curve, 0 gives 10.5, 1.5 gives 5.5 and 3 gives 0.5.
		float inverseClampedRatio = 1f - Mathf.Clamp01(Mathf.InverseLerp(0f, 3f, distance));
		float val = labelScaleCurve.Evaluate(inverseClampedRatio);
		return 0.5f + val * 10f;
	}

	public float CurrentOrientationAngle { get; private set; }
	public void OnDeviceOrientationChange(float angle)
	{
		CurrentOrientationAngle = angle;
	}
}
