/*
 * Turns a new touch that hits this object into a point in its parent's local space and raises
 * GroundPlaneHit with it. Optionally, a touch is skipped if a ray through the UI camera first hits
 * UI layers, so a tap on a button does not also count as a ground tap.
 */
using UnityEngine;

public class GroundPlane : MonoBehaviour
{
	public bool checkUICameraFirst;
	public LayerMask uiLayers;
	
	public LayerMask layersToHit;
	
	public event System.Action<Vector3> GroundPlaneHit;
	
	void Start ()
	{
		

	}
	
	void Update ()
	{
		CheckTouch();
	}
	
	bool CheckTouch( Ray ray, out Vector3 pnt )
	{
		RaycastHit hit;
		
		if( Physics.Raycast( ray, out hit, 1000, layersToHit ) && hit.transform.gameObject == gameObject )
		{
			Vector3 pos = hit.point;
			
			// The point is converted into the parent's local space rather than left in world
			// space.
			Vector3 localPos = transform.parent.InverseTransformPoint( pos );
			pnt = localPos;
			return true;

		}
		
		pnt = Vector3.zero;
		return false;
	}
	
	void CheckTouch()
	{
		Vector3 hitPoint = new Vector3();
		bool touchHitPlane = false;
		
		for( int i = 0; i < Input.touchCount; ++i )
		{
			if( !touchHitPlane ) // for now just check the first touch that hits the plane
			{
				if( Input.GetTouch(i).phase == TouchPhase.Began )
				{
					if( checkUICameraFirst && UICamera.mainCamera != null )
					{
						if( Physics.Raycast( UICamera.mainCamera.ScreenPointToRay( Input.GetTouch(i).position ), 1000, uiLayers.value ) )
							continue;
					}
					
					touchHitPlane = CheckTouch( Camera.main.ScreenPointToRay( Input.GetTouch(i).position ), out hitPoint );
				}
			}
		}
		
		// At most one event is raised per frame, carrying the first touch that hit the plane.
		if( touchHitPlane && GroundPlaneHit != null )
			GroundPlaneHit( hitPoint );
		
		
	}
}
