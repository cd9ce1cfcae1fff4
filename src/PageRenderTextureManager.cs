/*
 * Caches temporary render textures by id. A create call reuses an entry only when its size, and
 * its depth in the four-argument overload, matches. A mismatch logs an error and returns null, and
 * the cached texture is kept. Release and destruction give the textures back to Unity's temporary
 * pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class PageRenderTextureManager : MonoBehaviour
{
    private Dictionary<string, RenderTexture> CreatedRenderTextures = new Dictionary<string, RenderTexture>();

    //Gets the render texture, or null if it doesn't exist
    public RenderTexture GetRenderTexture(string id) {
        // A missing id logs an error and returns null instead of creating a texture.
        if (CreatedRenderTextures.ContainsKey(id))
        {
            return CreatedRenderTextures[id];
        }
        Logger.LogError(this, "Requested RenderTexture ID: " + id + " does not exist");
        return null;
    }
    //Returns a render texture with the specified width and height using the default depth
    public RenderTexture CreateOrGetRenderTexture(string id, int width, int height) {
        if (CreatedRenderTextures.ContainsKey(id))
        {
            // Depth is not compared here. An entry created with depth 24 is still returned for a
            // matching width and height.
            if (CreatedRenderTextures[id].width == width && CreatedRenderTextures[id].height == height)
            {
                return CreatedRenderTextures[id];
            }
            else {
                // For example, if an id is cached at 512x512, a request for 256x256 returns null
                // and the 512x512 texture stays cached.
                Logger.LogError(this, "Creating RenderTexture ID: " + id + " with different width or height than existing texture.");
                return null;
            }
        }
        // GetTemporary without a depth argument uses a depth buffer of 0.
        RenderTexture rt = RenderTexture.GetTemporary(width, height);
        CreatedRenderTextures.Add(id, rt);
        return rt;
    }
    //Returns a render texture with the specified width and height using a specific depth
    public RenderTexture CreateOrGetRenderTexture(string id, int width, int height, int depth) {
        if (CreatedRenderTextures.ContainsKey(id))
        {
            // All three values must match. For example, a cached 512x512 depth 16 entry does not
            // satisfy a request for depth 24.
            if (CreatedRenderTextures[id].width == width && CreatedRenderTextures[id].height == height && CreatedRenderTextures[id].depth == depth)
            {
                return CreatedRenderTextures[id];
            }
            else
            {
                Logger.LogError(this, "Creating RenderTexture ID: " + id + " with different width, height or depth than existing texture.");
                return null;
            }
        }
        RenderTexture rt = RenderTexture.GetTemporary(width, height, depth);
        CreatedRenderTextures.Add(id, rt);
        return rt;
    }

    //Frees the render texture and all associated allocations
    public bool ReleaseRenderTexture(string id)
    {
        if (CreatedRenderTextures.ContainsKey(id))
        {
            // The texture is returned to the pool before its entry is removed, so the dictionary
            // never holds a released texture.
            RenderTexture.ReleaseTemporary(CreatedRenderTextures[id]);
            CreatedRenderTextures.Remove(id);
            return true;
        }
        else {
            Logger.LogError(this, "Could not release RenderTexture ID: " + id + " does not exist");
            return false;
        }
    }

    private void OnDestroy()
    {
        //Clean up any allocated render textures
        foreach (KeyValuePair<string, RenderTexture> kvp in CreatedRenderTextures)
        {
            // Textures already released by id were removed from the dictionary, so this loop does
            // not release them a second time.
            RenderTexture.ReleaseTemporary(kvp.Value);
        }
        CreatedRenderTextures.Clear();
    }
    
}
