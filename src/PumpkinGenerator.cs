/*
 * Wraps a native library that builds a carved-pumpkin mesh from a page image and a mask, with
 * state held inside the library between calls. DoCarve pins the pixel arrays and starts native
 * model creation at fixed mesh sizes, with an optional alignment image. The caller polls
 * IsFinishedProcessing, clears the flag with ResetFinishedProcessing, and calls CreateMesh, which
 * copies the vertex, UV, triangle and seam buffers into a Unity Mesh. Cleanup then deletes the
 * native model, so it must come after CreateMesh.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using UnityEngine;
using AOT;

public class PumpkinGenerator {
	
    // Step 1 Mesh Creation
    [DllImport("PumpkinPage")]
    private static extern void CreateModels_Align(IntPtr image, int imageWidth, int imageHeight, IntPtr alignImage, int alignImageWidth, int alignImageHeight, IntPtr mask, int maskWidth, int maskHeight, int imageMeshWidth, int imageMeshHeight, int totalMeshWidth, int totalMeshHeight, int meshResolutionX, int meshResolutionY, float alignmentScale, PumpkinModelCreatedCallback callback, bool debug);
    [DllImport("PumpkinPage")]
    private static extern void CreateModels_NoAlign(IntPtr image, int imageWidth, int imageHeight, IntPtr mask, int maskWidth, int maskHeight, int imageMeshWidth, int imageMeshHeight, int totalMeshWidth, int totalMeshHeight, int meshResolutionX, int meshResolutionY, PumpkinModelCreatedCallback callback, bool debug);
    
    [DllImport("PumpkinPage")]
    private static extern bool isFinishedProcessing();

    [DllImport("PumpkinPage")]
    private static extern void resetFinishedProcessing();

    /// <summary>
    /// Each count is a number of scalar elements, not items: CreateMesh sizes its arrays by these
    /// counts and groups vertices by 3, UVs by 2 and seams by 2.
    /// </summary>
    [DllImport("PumpkinPage")]
    private static extern int getVertexCount();

    [DllImport("PumpkinPage")]
    private static extern int getTriangleCount();

    [DllImport("PumpkinPage")]
    private static extern int getNormalCount();

    [DllImport("PumpkinPage")]
    private static extern int getUVCount();
    
    [DllImport("PumpkinPage")]
    private static extern int getSeamCount();

    [DllImport("PumpkinPage")]
    private static extern void GetTriangles(IntPtr triangles);

    [DllImport("PumpkinPage")]
    private static extern void GetVertices(IntPtr vertices);

    [DllImport("PumpkinPage")]
    private static extern void GetNormals(IntPtr normals);

    [DllImport("PumpkinPage")]
    private static extern void GetUV(IntPtr uv);

    [DllImport("PumpkinPage")]
    private static extern void GetSeams(IntPtr seams);

    [DllImport("PumpkinPage")]
    private static extern float GetVersionNumber();

    [DllImport("PumpkinPage")]
    private static extern void DeleteModel();

	
	/// <summary>
	/// Takes no arguments; it only signals that native processing has ended.
	/// </summary>
	public delegate void PumpkinModelCreatedCallback();

    // Holds the delegate handed to the native library so it stays alive until the library calls it.
    private static PumpkinModelCreatedCallback activeCallback;

    /// <summary>
    /// Carve the specifed tex, mask, callback and debug. based on a image
    /// </summary>
    /// <param name="tex">Tex.</param>
    /// <param name="mask">Mask.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="debug">If set to <c>true</c> debug.</param>
    public void DoCarve (Texture2D tex, Texture2D mask, PumpkinModelCreatedCallback callback, bool debug = false) {

        // GetPixels32 returns one Color32 per pixel, row by row from the bottom-left, and needs a
        // readable texture.
        Color32[] colorMap = tex.GetPixels32();
        Color32[] maskMap = mask.GetPixels32();

        // Pinning keeps the garbage collector from moving the arrays while native code reads their
        // addresses.
        GCHandle colorHandle = GCHandle.Alloc(colorMap, GCHandleType.Pinned);
        GCHandle maskHandle = GCHandle.Alloc(maskMap, GCHandleType.Pinned);

        activeCallback = callback;
        CreateModels_NoAlign(
            colorHandle.AddrOfPinnedObject(), tex.width, tex.height,
            maskHandle.AddrOfPinnedObject(), mask.width, mask.height,
            1024, 1024, // imageMeshResolution	
            1800, 800, // totalMeshResolution	
            20, 20, // totalMeshSubdivisions	
            callback,
            debug
        );

        // Released once the native call returns, which unpins the arrays. The finished model is
        // read later through the getters, not from these arrays.
        colorHandle.Free();
        maskHandle.Free();
    }

    /// <summary>
    /// Carve the specified tex, mask, alignTex, alignmentScale, callback and debug with a align texture.
    /// </summary>
    /// <param name="tex">Tex.</param>
    /// <param name="mask">Mask.</param>
    /// <param name="alignTex">Align tex.</param>
    /// <param name="alignmentScale">Alignment scale.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="debug">If set to <c>true</c> debug.</param>
    public void DoCarve (Texture2D tex, Texture2D mask, Texture2D alignTex, float alignmentScale, PumpkinModelCreatedCallback callback, bool debug = false) {

        // Same as the other overload, plus the alignment image and scale; all three arrays are
        // pinned for the call.
        Color32[] colorMap = tex.GetPixels32();
        Color32[] maskMap = mask.GetPixels32();
        Color32[] alignTexMap = alignTex.GetPixels32();

        GCHandle colorHandle = GCHandle.Alloc(colorMap, GCHandleType.Pinned);
        GCHandle maskHandle = GCHandle.Alloc(maskMap, GCHandleType.Pinned);
        GCHandle alignTexHandle = GCHandle.Alloc(alignTexMap, GCHandleType.Pinned);

        activeCallback = callback;
        // The native argument order puts the alignment image before the mask, unlike this method's
        // parameter order.
        CreateModels_Align(
            colorHandle.AddrOfPinnedObject(), tex.width, tex.height,
            alignTexHandle.AddrOfPinnedObject(), alignTex.width, alignTex.height,
            maskHandle.AddrOfPinnedObject(), mask.width, mask.height,
            1024, 1024, // imageMeshResolution	
            1800, 800, // totalMeshResolution	
            20, 20, // totalMeshSubdivisions	
            alignmentScale,
            callback,
            debug
        );

        alignTexHandle.Free();
        colorHandle.Free();
        maskHandle.Free();
    }
	
    /// <summary>
    /// For each buffer it sizes a managed array by the native count, pins it, copies into it, then
    /// unpins it. Flat floats are regrouped, so 9 floats become 3 vertices. Unity recalculates the
    /// normals, then each seam pair gets their average so both vertices shade alike.
    /// </summary>
    public Mesh CreateMesh () {

        // Get new Mesh
        Mesh mesh = new Mesh();

        GCHandle handle;
        // Set Vertices
        float[] v = new float[getVertexCount()];
        handle = GCHandle.Alloc(v, GCHandleType.Pinned);
        GetVertices(handle.AddrOfPinnedObject());
        handle.Free();
        
        List<Vector3> verts = new List<Vector3>();
        // The count must be a multiple of 3, otherwise v[i+2] indexes past the end; the UV loop
        // likewise needs an even count.
        for (int i = 0; i < v.Length; i+=3) {
            verts.Add(new Vector3(v[i], v[i+1], v[i+2]));
        }

        mesh.vertices = verts.ToArray();

        // Set UVs
        float[] x = new float[getUVCount()];
        handle = GCHandle.Alloc(x, GCHandleType.Pinned);
        GetUV(handle.AddrOfPinnedObject());
        handle.Free();
        
        List<Vector2> UVs = new List<Vector2>();
        for (int i = 0; i < x.Length; i+=2) {
            UVs.Add(new Vector2(x[i], x[i+1]));
        }
        mesh.uv = UVs.ToArray();

        // Set Triangles
        int[] t = new int[getTriangleCount()];
        handle = GCHandle.Alloc(t, GCHandleType.Pinned);
        GetTriangles(handle.AddrOfPinnedObject());
        handle.Free();


        mesh.triangles = t;
        // Normals must exist before the seam merge reads them below.
        mesh.RecalculateNormals();

        int[] s = new int[getSeamCount()];
        handle = GCHandle.Alloc(s, GCHandleType.Pinned);
        GetSeams(handle.AddrOfPinnedObject());
        handle.Free();

        // Merge normals at seams.
        Vector3[] normals = mesh.normals;
        for (int i = 0; i < s.Length; i+= 2)
        {
            // Example: (1,0,0) and (0,1,0) average to (0.5,0.5,0), which is not renormalized and
            // has length about 0.707.
            Vector3 avg = (normals[s[i]] + normals[s[i+1]]) / 2;
            normals[s[i]] = avg;
            normals[s[i+1]] = avg;
        }
        // Mesh.normals returns a copy, so the edited array has to be assigned back.
        mesh.normals = normals;
        
        return mesh;
    }

    /// <summary>
    /// Frees the native model; the getters used by CreateMesh read from it, so call this
    /// afterwards.
    /// </summary>
    public void Cleanup() {
        DeleteModel();
    }

    public bool IsFinishedProcessing () {
        return isFinishedProcessing();
    }

    /// <summary>
    /// The native flag stays set until cleared here, so without this the poller would rebuild the
    /// mesh every frame.
    /// </summary>
    public void ResetFinishedProcessing () {
        resetFinishedProcessing();
    }
}
