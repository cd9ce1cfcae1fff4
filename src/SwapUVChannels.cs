/*
 * Swaps a mesh's UV channels 0 and 1 once at start; both are read before either is written, so
 * neither set is lost.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwapUVChannels : MonoBehaviour
{
    private MeshFilter mf;

    public bool useSharedMesh;

    void Start()
    {
        mf = GetComponent<MeshFilter>();
        List<Vector2> uvList1 = new List<Vector2>();
        List<Vector2> uvList2 = new List<Vector2>();
        // sharedMesh changes every user of that mesh, while mesh gives this object its own copy.
        Mesh currentMesh = useSharedMesh ? mf.sharedMesh : mf.mesh;

        currentMesh.GetUVs(0, uvList1);
        currentMesh.GetUVs(1, uvList2);
        currentMesh.SetUVs(0, uvList2);
        currentMesh.SetUVs(1, uvList1);
    }

    void Update()
    {
    }
}
