/*
 * Turns touch input into moves of a scene transform, and turns taps into pin requests. Init must
 * store the transform first, because Update does nothing until it is set. Each frame, Update
 * compares the touch count with the previous frame's count. A new touch starts tracking, a
 * two-finger pinch translates and scales, and a one-finger drag rotates. When the fingers lift
 * after a short or motionless touch that hit no scene object (except the ground plane) and no
 * visible UI, it asks PinningManager to pin there, unless ButtonPressed flagged the touch.
 */
using System;
using UnityEngine;

public class PinningDragManager : MonoBehaviour
{
	public bool enableTranslate = true;

	public bool enableScale = true;

	public bool enableRotation = true;

	public bool swapTranslateYZaxis;

	public bool lockYRotation;

	public float TranslateScale = 1f;

	public float scaleSpeed = 0.5f;

	private float scale = 1f;

	private static PinningDragManager _instance;

	private Transform SceneTransform;

	private bool touchWithoutDrag;

	private Vector2 lastTouchPosition = Vector2.zero;

	private int lastTouchCount = 0;

	private float timeTouchStart;

	private bool buttonPushed;

	public StoredTransform initialSceneTransform;

	public static PinningDragManager Instance
	{
		get
		{
			if (PinningDragManager._instance == null)
			{
				// Looked up once and cached; returns null if no instance exists in the scene.
				PinningDragManager._instance = (UnityEngine.Object.FindObjectOfType(typeof(PinningDragManager)) as PinningDragManager);
			}
			return PinningDragManager._instance;
		}
	}

	public void ResetTransforms()
	{
		if (this.initialSceneTransform != null && this.SceneTransform != null)
		{
			this.initialSceneTransform.To(this.SceneTransform);
		}
	}

	public void Init(Transform _SceneTransform)
	{
		this.SceneTransform = _SceneTransform;
		// The snapshot is taken before the reset, so ResetTransforms can later restore this
		// starting state.
		this.initialSceneTransform = StoredTransform.CreateFrom(this.SceneTransform, true);
		this.ResetTransforms();
	}

	public void ButtonPressed()
	{
		this.buttonPushed = true;
	}

	private void Update()
	{
		if (this.SceneTransform == null)
		{
			return;
		}
		if (Input.touchCount > 0)
		{
			this.lastTouchPosition = Input.GetTouch(0).position;
			if (this.lastTouchCount == 0)
			{
				this.touchWithoutDrag = true;
				this.timeTouchStart = Time.realtimeSinceStartup;
				// Only the x component is read, so scaling treats the transform as uniformly
				// scaled.
				this.scale = this.SceneTransform.localScale.x;
			}
			else if (Input.touchCount == 2)
			{
				Touch touch = Input.GetTouch(0);
				Touch touch2 = Input.GetTouch(1);
				// Subtracting deltaPosition gives each finger's position in the previous frame.
				Vector2 vector = touch.position - touch.deltaPosition;
				Vector2 vector2 = touch2.position - touch2.deltaPosition;
				float magnitude = (vector - vector2).magnitude;
				float magnitude2 = (touch.position - touch2.position).magnitude;
				// Positive when the fingers close in. A 1-pixel closing with scaleSpeed 0.5 and
				// scale 1 gives scale 0.5.
				float num = magnitude - magnitude2;
				Vector2 a = (vector + vector2) / 2f;
				Vector2 b = (touch.position + touch2.position) / 2f;
				// Pan speed grows with the scale from before this frame's pinch.
				Vector2 vector3 = (b - a) * (this.TranslateScale * this.scale);
				this.scale -= num * (this.scaleSpeed * this.scale);
				this.scale = Mathf.Max(this.scale, 0.1f);
				if (this.enableTranslate)
				{
					if (!this.swapTranslateYZaxis)
					{
						// Screen y maps to local x, and screen x to negative local y.
						this.SceneTransform.localPosition += new Vector3(vector3.y, -vector3.x, 0f);
					}
					else
					{
						this.SceneTransform.localPosition += new Vector3(vector3.y, 0f, -vector3.x);
					}
				}
				if (this.enableScale)
				{
					this.SceneTransform.localScale = new Vector3(this.scale, this.scale, this.scale);
				}
				this.touchWithoutDrag = false;
			}
			else if (Input.touchCount == 1)
			{
				Touch touch3 = Input.GetTouch(0);
				// A mirrored camera flips the sign of horizontal rotation.
				Vector3 eulers = new Vector3((!this.lockYRotation) ? (-touch3.deltaPosition.y) : 0f, (!ColARManager.Instance.CameraMirrored) ? (-touch3.deltaPosition.x) : touch3.deltaPosition.x, 0f);
				if (this.enableRotation)
				{
					this.SceneTransform.Rotate(eulers);
				}
				if (touch3.deltaPosition.magnitude > 0.1f)
				{
					this.touchWithoutDrag = false;
				}
			}
		}
		else
		{
			// A touch counts as a tap if it never dragged or lasted under 0.2 seconds.
			if (this.lastTouchCount != 0 && !this.buttonPushed && (this.touchWithoutDrag || Time.realtimeSinceStartup - this.timeTouchStart < 0.2f))
			{
				RaycastHit raycastHit;
				bool flag = Physics.Raycast(ColARManager.Instance.ARCamera.ScreenPointToRay(this.lastTouchPosition), out raycastHit, float.PositiveInfinity, ColARManager.Instance.ARCamera.cullingMask);
				bool flag2 = false;
				if (!flag || raycastHit.collider.gameObject == PinningManager.Instance.GroundPlane)
				{
					RaycastHit raycastHit2;
					if (!Physics.Raycast(UICamera.mainCamera.ScreenPointToRay(this.lastTouchPosition), out raycastHit2, float.PositiveInfinity, UICamera.mainCamera.cullingMask))
					{
						flag2 = true;
					}
					else
					{
						UIWidget component = raycastHit2.collider.gameObject.GetComponent<UIWidget>();
						// Widgets that are nearly transparent count as empty space.
						if (component != null && component.finalAlpha < 0.001f)
						{
							flag2 = true;
						}
					}
				}
				if (flag2 && PinningManager.Instance.pinnedMode != PinningManager.PinnedTrackingMode.None)
				{
					PinningManager.Instance.PinOnScreen(this.lastTouchPosition);
					if (this.enableScale)
					{
						this.SceneTransform.localScale = new Vector3(this.scale, this.scale, this.scale);
					}
				}
			}
			// The button flag covers only the touch that just ended.
			this.buttonPushed = false;
		}
		this.lastTouchCount = Input.touchCount;
	}
}
