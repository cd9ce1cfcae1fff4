/*
 * Runs a three-item ordering quiz. Three distinct random items from quizItemsInOrder are copied
 * into the drag holders, and the player drags them onto three placement circles for small, middle
 * and large. The items call StartDrag and StopDrag on mouse press and release. While a target is
 * set, LateUpdate moves it across the quiz's own collider, keeps it away from the other two items,
 * and assigns it to a free circle within reach. Once nothing is being dragged and all circles are
 * filled, the placement is graded against the sorted item indices, shown briefly, then reported as
 * won or sent back for another try.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpaceComparisonQuiz : MonoBehaviour {
	public SpaceComparisonScene scene;

	public GameObject[] dragHolders;
	public GameObject[] quizItemsInOrder;

	public float maxXDragDistance = 0.75f;
	public float maxZDragDistance = 0.6f;

	public GameObject[] placementCircles;
	public Color circleColorWhenVacant = Color.white;
	public Color circleColorWhenOccupied = Color.blue;
	public Color circleColorWhenCorrect = Color.green;
	public Color circleColorWhenIncorrect = Color.red;

	Vector3 dragOffset = Vector3.zero;

	GameObject target;
	bool newTarget;

	GameObject[] dragOptions = new GameObject[3];
	GameObject[] occupents = new GameObject[3];
	int[] answers = new int[3];

	/// <summary>
	/// In Pending, LateUpdate does nothing until StartQuiz resets the state to Unsolved.
	/// </summary>
	public enum QuizStage {Unsolved=0, Solved=1, Incorrect=2, Pending=3}

	float planetQuizScale = 1.5f;

	float allPlacedTime;

	public AudioClip planetPlacementSound;
	public AudioClip quizFailSound;
	public AudioClip quizSuccessSound;

	public TextMesh smallTextMesh;
	public TextMesh middleTextMesh;
	public TextMesh largeTextMesh;
	public int RoundsCorrectInARow {private set; get;}
	
	QuizStage quizState;

	void ResetQuiz() {
		smallTextMesh.text = "Small";
		middleTextMesh.text = "Middle";
		largeTextMesh.text = "Large";

		quizState = QuizStage.Unsolved;

		// Clearing occupents afterwards drops references to items this rebuild has just destroyed.
		PopulateDragHolders();

		for (int i = 0; i < 3; i++) {
			occupents[i] = null;
		}
	}

	void Start() {
		RoundsCorrectInARow = 0;
	}

	public void StartQuiz(bool firstRun) {
		ResetQuiz();

		if (firstRun) {
			scene.sceneUI.ShowQuizInstructions();
		}

	}
	
	public void PopulateDragHolders() {
		var quizItems = new List<GameObject> (quizItemsInOrder);

		for (int i = 0; i < 3; i++) {
			Utility.DestroyAllChildren(dragHolders[i].transform);

			// Removing each pick from the working list keeps the three copies distinct;
			// quizItemsInOrder needs at least three entries.
			GameObject copyFrom = quizItems[Random.Range(0,quizItems.Count)];
			quizItems.Remove(copyFrom);

			GameObject item = Instantiate(copyFrom);
			item.transform.parent = dragHolders[i].transform;
			item.transform.localPosition = Vector3.zero;
			item.transform.localRotation = Quaternion.identity;
			item.transform.localScale = Vector3.one * planetQuizScale;
			// Keeps the prefab's name, so the solved labels show it rather than a clone name.
			item.name = copyFrom.name;
			
			dragOptions[i] = item;
		}

		for (int i = 0; i < 3; i++) {
			answers[i] = dragOptions[i].GetComponent<SpaceComparisonObject>().index;
		}
		// After sorting, answers[0] is the smallest index and belongs in circle 0; for example,
		// picks 5, 2 and 7 give answers 2, 5 and 7.
		System.Array.Sort(answers);

		Debug.Log("Answers: " + answers[0] + ", " + answers[1] + ", " + answers[2]);
	}
	
	void LateUpdate() {
		if (quizState == QuizStage.Unsolved) {
			if (target != null) {
				SpaceComparisonObject sco = target.GetComponent<SpaceComparisonObject>();

				RaycastHit hit;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				// The ray must hit this quiz object's own collider, which serves as the drag
				// surface. The items' colliders are off during a drag, so they do not block the
				// ray.
				if (Physics.Raycast(ray, out hit, 100f) && hit.collider.gameObject == gameObject) {

					//Drag first then maybe snap
					if (newTarget) {
						// Stored on the first hit, so the item keeps its grab point instead of
						// snapping its centre to the cursor.
						dragOffset = hit.point - target.transform.position;
						newTarget = false;
					}

					int targetIndex = 0;
					for (int i = 0; i < 3; i++) {
						if (dragOptions[i] == target) {
							targetIndex = i;
						}
					}

					// These are the other two items; for example, target 1 gives 2 and 0.
					int overlap1Index = (targetIndex+1)%3;
					int overlap2Index = (overlap1Index+1)%3;

					Vector3 unsnappedPos = hit.point - dragOffset;

					float minDist = 0.2f;
					Vector3 c1 = dragOptions[overlap1Index].transform.position;
					Vector3 c2 = dragOptions[overlap2Index].transform.position;
					float r1 = Vector3.Distance(unsnappedPos, c1);
					float r2 = Vector3.Distance(unsnappedPos, c2);

					// If the new position is closer than 0.2 to either other item, it moves to
					// where two circles meet. The circles are centred on the other items, with
					// radii equal to the current distances raised to at least 0.2. The meeting
					// point nearer the dragged position is taken. If the circles do not meet, the
					// position stays as dragged.
					if (r1 < minDist || r2 < minDist) {
						r1 = Mathf.Max(r1, minDist);
						r2 = Mathf.Max(r2, minDist);
						float xi, yi, xip, yip;
						// Intersection is done in the XZ plane; the pushed point keeps the dragged height.
						int points = circle_circle_intersection(c1.x, c1.z, r1, c2.x, c2.z, r2, out xi, out yi, out xip, out yip);
						if (points == 1) {
							Vector3 pt1 = new Vector3(xi, unsnappedPos.y, yi);
							Vector3 pt2 = new Vector3(xip, unsnappedPos.y, yip);
							if (Vector3.Distance(unsnappedPos, pt1) < Vector3.Distance(unsnappedPos, pt2)) {
								unsnappedPos = pt1;
							} else {
								unsnappedPos = pt2;
							}
						}
					}

					// Stored in the parent's local space, the same space as targetPosition.
					Vector3 localTargetPos = target.transform.parent.InverseTransformPoint(unsnappedPos);
					target.transform.localPosition = localTargetPos;

				}

				// Circle placement is worked out from scratch on each frame of the drag.
				sco.placementCircleIndex = -1;
				bool newPlacement = false;

				//Clear self from occupent
				for (int i = 0; i < 3; i++) {
					if (occupents[i] == target) {
						occupents[i] = null;
					}
				}

				for (int i = 0; i < placementCircles.Length; i++) {

					Vector3 diff = target.transform.position - placementCircles[i].transform.position;

					// Measured in the circle's local space, so the 0.2 reach scales with the
					// circle's transform.
					Vector3 localDiff = placementCircles[i].transform.InverseTransformVector(diff);

					float dist = localDiff.magnitude;

					if (dist < 0.2f) {
						// The first circle in range that is empty or already holds this item wins;
						// a circle holding another item is skipped.
						if (occupents[i] == null || occupents[i] == target) {
							if (sco.placementCircleIndex != i) {
								newPlacement = true;
							}
							sco.placementCircleIndex = i;
							break;
						}
					}
				}
				
				if (sco.placementCircleIndex != -1) {
					occupents[sco.placementCircleIndex] = target;

					sco.targetPosition = target.transform.parent.InverseTransformPoint(placementCircles[sco.placementCircleIndex].transform.position);
				} else {
					// Not in any circle, so once released the item returns to its drag holder.
					sco.targetPosition = Vector3.zero;
				}
			}


			bool allCorrect = true;
			bool allPlaced = true;
			//For each circle
			for (int i = 0; i < 3; i++) {
				//If not occupied
				if (occupents[i] == null) {
					// Colours are reapplied on every Unsolved frame, which overwrites any earlier
					// green or red tint.
					placementCircles[i].GetComponentInChildren<Renderer>().material.color = circleColorWhenVacant;
					allCorrect = false;
					allPlaced = false;
				//If occupied
				} else {
					placementCircles[i].GetComponentInChildren<Renderer>().material.color = circleColorWhenOccupied;
					//If incorrect
					if (answers[i] != occupents[i].GetComponent<SpaceComparisonObject>().index) {
						allCorrect = false;
					}
				}
			}

			// Grading waits until the player lets go, so passing over the last free circle
			// mid-drag does not count.
			if (target == null && allPlaced) {
				allPlacedTime = Time.timeSinceLevelLoad;
				if (allCorrect) {
					quizState = QuizStage.Solved;
				} else {
					quizState = QuizStage.Incorrect;
				}
			}
		}

		if (quizState == QuizStage.Solved) {
			//Make all occupied spots green
			for (int i = 0; i < 3; i++) {
				placementCircles[i].GetComponentInChildren<Renderer>().material.color = circleColorWhenCorrect;
			}

			//Make labels show
			smallTextMesh.text = occupents[0].name;
			middleTextMesh.text = occupents[1].name;
			largeTextMesh.text = occupents[2].name;

			float elapsed = Time.timeSinceLevelLoad - allPlacedTime;
			// The green result shows for half a second before the win is reported. Switching to
			// Pending ends this branch, so the sound and the counter fire once.
			if (elapsed > 0.5f) {
				NGUITools.PlaySound(quizSuccessSound);
				RoundsCorrectInARow++;
				scene.sceneUI.ShowQuizWon();
				quizState = QuizStage.Pending;
			}
		}

		if (quizState == QuizStage.Incorrect) {
			// Any wrong round resets the streak.
			RoundsCorrectInARow = 0;

			//Make all occupied spots red
			for (int i = 0; i < 3; i++) {
				placementCircles[i].GetComponentInChildren<Renderer>().material.color = circleColorWhenIncorrect;
			}

			float elapsed = Time.timeSinceLevelLoad - allPlacedTime;
			// After one second of red, all items are released from their circles and glide back to
			// their holders, so the player retries with the same three items.
			if (elapsed > 1f) {
				//Reset
				NGUITools.PlaySound(quizFailSound);
				for (int i = 0; i < 3; i++) {
					occupents[i] = null;
					dragOptions[i].GetComponent<SpaceComparisonObject>().placementCircleIndex = -1;
					dragOptions[i].GetComponent<SpaceComparisonObject>().targetPosition = Vector3.zero;
				}
				quizState = QuizStage.Unsolved;
			}
		}
		

		
	}

	public void StartDrag(GameObject t) {
		target = t;
		newTarget = true;
		
		for (int i = 0; i < 3; i++) {
			// Turning off every item's collider lets the quiz raycast reach the drag surface
			// beneath the items.
			dragOptions[i].GetComponent<Collider>().enabled = false;
		}
		Debug.Log("Selected: " + target.name);
	}

	public void StopDrag() {
		// Colliders are restored only if a drag was active.
		if (target != null) {
			for (int i = 0; i < 3; i++) {
				dragOptions[i].GetComponent<Collider>().enabled = true;
			}
			Debug.Log("Stopping drag");
			target = null;
		}
	}

	/// <summary>
	/// Intersects two circles in a 2D plane. It returns 0, with all outputs zero, when the circles
	/// are too far apart or one lies inside the other. Otherwise it returns 1 and writes two
	/// points, which coincide when the circles just touch. Example: centres (0,0) and (2,0) with
	/// both radii 2 give d = 2, a = 1 and h = √3, so the points are (1, √3) and (1, -√3).
	/// </summary>
	public int circle_circle_intersection(float x0, float y0, float r0, float x1, float y1, float r1, out float xi, out float yi, out float xi_prime, out float yi_prime) {
		float a, dx, dy, d, h, rx, ry;
		float x2, y2;
		
		/* dx and dy are the vertical and horizontal distances between
		 * the circle centers.
		 */
		dx = x1 - x0;
		dy = y1 - y0;
		
		/* Determine the straight-line distance between the centers. */
		d = Mathf.Sqrt((dy*dy) + (dx*dx));
		
		/* Check for solvability. */
		if (d > (r0 + r1)) {
			/* no solution. circles do not intersect. */
			xi = yi = xi_prime = yi_prime = 0;
			return 0;
		}
		if (d < Mathf.Abs(r0 - r1)) {
			/* no solution. one circle is contained in the other */
			xi = yi = xi_prime = yi_prime = 0;
			return 0;
		}
		
		/* 'point 2' is the point where the line through the circle
		 * intersection points crosses the line between the circle
		 * centers.  
		 */
		
		/* Determine the distance from point 0 to point 2. */
		a = ((r0*r0) - (r1*r1) + (d*d)) / (2.0f * d) ;
		
		/* Determine the coordinates of point 2. */
		x2 = x0 + (dx * a/d);
		y2 = y0 + (dy * a/d);
		
		/* Determine the distance from point 2 to either of the
		 * intersection points.
		 */
		h = Mathf.Sqrt((r0*r0) - (a*a));
		
		/* Now determine the offsets of the intersection points from
		 * point 2.
		 */
		rx = -dy * (h/d);
		ry = dx * (h/d);
		
		/* Determine the absolute intersection points. */
		xi = x2 + rx;
		xi_prime = x2 - rx;
		yi = y2 + ry;
		yi_prime = y2 - ry;
		
		return 1;
	}
}
