/*
 * Holds prefabs, map definition strings and timing values set in the inspector. It clears
 * generated content by destroying every child of this transform.
 */
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
	[SerializeField] public GameObject fenceStr;
	[SerializeField] public GameObject fenceTurnR;
	[SerializeField] public GameObject fenceTurnL;
	[SerializeField] public GameObject fenceJump;
	[SerializeField] public GameObject fenceEnd;
	[SerializeField] public GameObject collectLow;
	[SerializeField] public GameObject collectTop;
	[SerializeField] public GameObject crow;
	[SerializeField] public GameObject cliff;

	[SerializeField] public string[] mapDefinition;
	[SerializeField] public float assetsDistanceMts = 1f;
	[SerializeField] public float levelTime = 60f;

	[SerializeField] public float speedMtrSec = 2f;
	[SerializeField] public float mp_objects = 4.25f;

	/// <summary>
	/// Delete.
	/// </summary>
	private void DeleteMap()
	{
		int children = transform.childCount;
		// Children are copied into an array first, so destroying them does not change the
		// hierarchy while it is being enumerated.
		Transform[] del = new Transform[children];

		int cnt = 0;
		if (children > 0)
		{
			foreach (Transform child in transform)
			{
				del[cnt] = child;
				cnt++;
			}
			for (int idx = 0; idx < children; idx++)
			{
				// Destroys each child at once rather than at frame end. The true flag allows
				// destroying assets too.
				DestroyImmediate(del[idx].gameObject, true);
			}
		}
		// Rotation is reset even when there were no children to remove.
		transform.rotation = Quaternion.identity;
	}
}
