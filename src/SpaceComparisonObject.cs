/*
 * Drives one comparison item that can show either a space body or a familiar object, along with a
 * floating label. Each frame the label turns to face the camera, flips 180 degrees when the
 * familiar side is shown, fades with distance and rescales. When the item is not being dragged, it
 * glides toward targetPosition, which the quiz sets. The scene broadcasts ShowSpaceObject,
 * ShowFamiliarObject and StepChanged to it, and each of these stores its state and calls Refresh
 * to choose which children are active. In the quiz part, mouse press and release hand the item to
 * the quiz's drag logic.
 */
using UnityEngine;

public class SpaceComparisonObject : MonoBehaviour {
	SpaceComparisonScene scene;

	public int index;
	public GameObject spaceObject;
	public GameObject familiarObject;
	public GameObject labelGO;
	Vector3 initialScale;
	float labelScaleFactor;

	// Quiz
	public Vector3 targetPosition;
	public int placementCircleIndex = -1;
	bool dragging;
	bool waitingToPop;

	bool showSpaceObject = true;

	int currentStep = -1;

	float targetAngleOffset;
	float angleOffset;

	void Awake() {
		scene = FindObjectOfType<SpaceComparisonScene>();
    }

    void Start() {
		if (labelGO != null) {
			initialScale = labelGO.transform.localScale;
			labelScaleFactor = transform.localScale.x; //Needed for NGUI style scaling object to fit in world
		}
		ShowSpaceObject();
	}
	
	// Update is called once per frame
	void Update () {
		if (labelGO != null) {
			targetAngleOffset = showSpaceObject ? 0 : 180;
			
			// At 600 degrees per second, a full 180 degree flip takes 0.3 seconds.
			angleOffset = Mathf.MoveTowards(angleOffset, targetAngleOffset, Time.deltaTime*600f);

			//Orient to face user
			labelGO.transform.LookAt(Camera.main.transform, Quaternion.AngleAxis(scene.CurrentOrientationAngle, Camera.main.transform.forward) * Camera.main.transform.up);
			//Flip offset based on toggle
			labelGO.transform.Rotate(0.0f, angleOffset, 0.0f, Space.Self);
			
			float distance = (Camera.main.transform.position - labelGO.transform.position).magnitude;

			// Fully opaque up to 3 units away and fully transparent from 4 units; at 3.5 units
			// alpha is 0.5. Every child renderer gets this white tint, not only the label.
			float alpha = 1.0f - Mathf.Clamp01(Mathf.InverseLerp(3.0f, 4.0f, distance));
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; i++) {
				renderers[i].material.color = new Color(1.0f, 1.0f, 1.0f, alpha);
			}

			//Maintain label size at any distance
			if (distance > 2f) {distance = 2f;}
			Vector3 scaleModifier = transform.lossyScale; //Need to counter inherited scale values to get world scale to match NGUI canvas scaling
			scaleModifier = new Vector3(1f/scaleModifier.x, 1f/scaleModifier.y, 1f/scaleModifier.z);
			// Label scale grows with distance, capped at 2 units, and is divided by this item's
			// world scale. For example, a lossy scale of 0.25 at distance 1.5 gives 0.5 × 1.5 × 4
			// = 3 per axis.
			labelGO.transform.localScale = scaleModifier * 0.5f * distance;
		}

		if (!dragging) {
			// targetPosition is in the parent's local space, so Vector3.zero means back at the
			// drag holder; speed is 2 units per second.
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetPosition, Time.deltaTime*2f);

			// The pop plays once, when a released item that landed in a circle has nearly arrived.
			if (waitingToPop && Vector3.Distance(transform.localPosition, targetPosition) < 0.05f) {
				waitingToPop = false;
				//Play pop sound
				NGUITools.PlaySound(scene.quiz.planetPlacementSound);
			}

		}
	}

	void ShowFamiliarObject() {
		showSpaceObject = false;
		Refresh();
	}

	void ShowSpaceObject() {
		showSpaceObject = true;
		Refresh();
	}

	public void StepChanged(int step) {
		currentStep = step;
		Refresh();
	}

	void Refresh() {
		if (scene.CurrentScenePart == SpaceComparisonScene.ScenePart.Comparison) {
			//If we are current step OR next step
			if ((index >= (currentStep-1) && index <= (currentStep+1)) || currentStep == 8 || currentStep == 0) {
				spaceObject.SetActive(showSpaceObject);
				familiarObject.SetActive(!showSpaceObject);
				labelGO.SetActive(true);
			} else {
				spaceObject.SetActive(false);
				familiarObject.SetActive(false);
				labelGO.SetActive(false);
			}

			// On step 8, only the item with index 9 keeps its label.
			if (currentStep == 8) {
				labelGO.SetActive(index == 9);
			}
		}

		if (scene.CurrentScenePart == SpaceComparisonScene.ScenePart.Quiz) {
			spaceObject.SetActive(showSpaceObject);
			familiarObject.SetActive(!showSpaceObject);
			labelGO.SetActive(false);
		}
	}

	void OnMouseDown() {
		if (scene.CurrentScenePart == SpaceComparisonScene.ScenePart.Quiz) {
			dragging = true;
			scene.quiz.StartDrag(gameObject);
		}
	}

	void OnMouseUp() {
		if (scene.CurrentScenePart == SpaceComparisonScene.ScenePart.Quiz) {
			dragging = false;
			scene.quiz.StopDrag();
			// Pop only if the quiz left this item in a placement circle when the drag ended.
			waitingToPop = ! (placementCircleIndex == -1);
		}
	}
}
