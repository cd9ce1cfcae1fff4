/*
 * Stores one fence segment's type info and its two end points; midPoint is their average.
 */
using UnityEngine;

public class MurphyFencePart : MonoBehaviour {

	public MurphyFenceLevel.FencePartInfo fencePartInfo;

	public Vector3 startPoint;
	public Vector3 endPoint;

	public Vector3 midPoint {
		get {
			return (startPoint + endPoint) / 2.0f;
		}
	}
}
