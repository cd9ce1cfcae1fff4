/*
 * Anchors an NGUI widget to the device's safe area, relative to a root rect, at the Unity callback
 * chosen by updateType. Unless it runs every frame, Update also reapplies it when
 * Screen.orientation changes.
 */
using UnityEngine;

public class NGUIScreenSafeArea : MonoBehaviour
{
	public UIRect rootNGUIRect;
	public UIWidget widgetToAdjust;

	public enum UpdateType {OnEnable, OnStart, OnUpdate};
	public UpdateType updateType = UpdateType.OnStart;

	public bool UpdateOnRotationChange = true;

	private ScreenOrientation lastOrientation;

	private void Start()
	{
		if (updateType == UpdateType.OnStart)
		{
			UpdateWidget();
		}
	}

	private void OnEnable()
	{
		if (updateType == UpdateType.OnEnable)
		{
			UpdateWidget();
		}
	}

	private void Update()
	{
		if (updateType == UpdateType.OnUpdate)
		{
			UpdateWidget();
		}
		else if (UpdateOnRotationChange)
		{
			if (lastOrientation != Screen.orientation)
			{
				UpdateWidget();
			}
		}
	}

	void UpdateWidget()
	{
		var safeArea = Screen.safeArea;
		float pixelRatio_Width = (float)Screen.width;
		float pixelRatio_Height = (float)Screen.height;
		// Dividing the pixel rect by the screen size turns it into fractions from 0 to 1. For
		// example, a safe-area x of 44 on a screen 1000 pixels wide becomes 0.044.
		var ajustedSafeArea = new Rect(safeArea.x / pixelRatio_Width, safeArea.y / pixelRatio_Height, safeArea.width / pixelRatio_Width, safeArea.height / pixelRatio_Height);
		// Right and top are x plus width and y plus height, each with a zero pixel offset.
		widgetToAdjust.SetAnchor(rootNGUIRect.gameObject, ajustedSafeArea.x, 0,ajustedSafeArea.y, 0, ajustedSafeArea.width + ajustedSafeArea.x, 0, ajustedSafeArea.height + ajustedSafeArea.y, 0);
		widgetToAdjust.ResetAndUpdateAnchors();
		lastOrientation = Screen.orientation;
	}
}
