/*
 * Scales the plane's model uniformly; the map calls this every frame.
 */
using UnityEngine;

public class ZenveLorPlane : MonoBehaviour 
{
	public ZenveLorScene scene;
	public GameObject planeModel;

	public void SetPlaneScale(float s) {
		planeModel.transform.localScale = Vector3.one * s;
	}
}
