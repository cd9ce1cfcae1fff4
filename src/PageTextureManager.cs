/*
 * Records each texture it clones so that it can be destroyed singly or together with the others
 * when this component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PageTextureManager : MonoBehaviour
{
    public List<Texture2D> textures = new List<Texture2D>();

	// Use this for initialization
	void Start ()
    {
	}
	
	public Texture2D CloneTexture(Texture2D original) {
        // The copy uses the default format and mipmaps rather than the original's. GetPixels32
        // needs the original to be readable.
        Texture2D tex = new Texture2D(original.width, original.height);
        tex.SetPixels32(original.GetPixels32());
        tex.Apply();

        textures.Add(tex);

        return tex;
    }

    public bool DestroyTexture(Texture2D texture) {
        // Returns false and destroys nothing for textures that were not cloned here.
        if (textures.Contains(texture))
        {
            textures.Remove(texture);
            Destroy(texture);
            return true;
        }
        return false;
    }

    private void OnDestroy()
    {
        //Destroy all allocated textures
        for (int i = 0; i < textures.Count; i++)
        {
            Destroy(textures[i]);
        }
        textures.Clear();
    }
}
