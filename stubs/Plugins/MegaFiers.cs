// Stand-in for MegaFiers' modifier stack and squeeze modifier: they hold their mesh and settings; the mesh is not deformed.
using UnityEngine;

public enum MegaAxis { Y = 1 }

public class MegaModifyObject : MonoBehaviour
{
	public Mesh mesh;

	public void MeshUpdated()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		mesh = filter != null ? filter.sharedMesh : null;
	}
}

public class MegaSqueeze : MonoBehaviour
{
	public MegaAxis axis;
	public float amount;
	public float crv;
	public float radialamount;
	public float radialcrv;
}
