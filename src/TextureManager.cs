/*
 * Loads textures for Resource objects on demand and shares each one among every caller that
 * registered a callback for it. A cached texture is handed back at once, and a Valid resource
 * starts a load coroutine. Any other resource is queued, and Update polls the queue every frame
 * until the resource becomes Valid. Each resource's callback list serves as its reference count:
 * when ReleaseTexture empties it, the texture is destroyed. The coroutine rechecks that list after
 * loading, so a texture released mid-load is destroyed instead of cached.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureManager: MonoBehaviour
{
	private static TextureManager _instance = null;
	/// <summary>
	/// Reuses a scene instance if one exists; otherwise it creates a GameObject to host one.
	/// </summary>
	public static TextureManager Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<TextureManager>();
			}
			if(_instance == null)
			{
				_instance = new GameObject("TextureManager").AddComponent<TextureManager>();
			}
			return _instance;
		}
	}
	
	public delegate void Texture2DLoadedCallback(Texture2D tex);
	/// <summary>
	/// A failed load stores null here, so later requests receive null straight away with no reload.
	/// </summary>
	private Dictionary<Resource, Texture2D> dictResourceToTexture = new Dictionary<Resource, Texture2D>();
	/// <summary>
	/// The number of callbacks per resource is its reference count.
	/// </summary>
	private Dictionary<Resource, List<Texture2DLoadedCallback>> dictResourceToCallback = new Dictionary<Resource, List<Texture2DLoadedCallback>>();
	
	private List<Resource> pendingDownloadings = new List<Resource>();
	
	public Dictionary<Texture2D, int> texturesAndReferenceCount
	{
		get
		{
			Dictionary<Texture2D, int> dict = new Dictionary<Texture2D, int>();
			
			Dictionary<Resource, Texture2D>.Enumerator resEunmerator = dictResourceToTexture.GetEnumerator();
			while (resEunmerator.MoveNext())
			{
				dict.Add(resEunmerator.Current.Value, dictResourceToCallback[resEunmerator.Current.Key].Count);
			}
			
			return dict;
		}
	}
	
	public int pendingDownloadCount
	{
		get
		{
			return pendingDownloadings.Count;
		}
	}
	
	/// <summary>
	/// A priority of -1 keeps the resource's own priority. A new priority applies only when the
	/// resource is first queued.
	/// </summary>
	public void RequestTexture(Resource r,Texture2DLoadedCallback callback, int newDownloadPriority = -1)
	{
		if(!dictResourceToCallback.ContainsKey(r))
		{
			dictResourceToCallback.Add(r, new List<Texture2DLoadedCallback>());
		}
		 
		// Registering the same callback twice neither counts it again nor invokes it again.
		if(dictResourceToCallback[r].Contains(callback))
		{
			//callback already added.
			return;
		}
		
		dictResourceToCallback[r].Add(callback);
		
		if(dictResourceToTexture.ContainsKey(r))
		{
			// A cached texture is delivered synchronously, inside this call.
			callback(dictResourceToTexture[r]);
		}
		else if(r.status == Resource.Status.Valid)
		{
			// A load already under way calls every callback in the list when it finishes.
			if(dictResourceToCallback[r].Count == 1)
			{
				StartCoroutine(LoadTextureFromResource(r));
			}
		}
		else
		{
			if(!pendingDownloadings.Contains(r))
			{
			  pendingDownloadings.Add(r);
				
				if(newDownloadPriority != -1)
				{
					r.downloadPriority = newDownloadPriority;
					PagePackManager.Instance.ReorderPendingDownloads();
				}
			}
		}
	}
	
	private void Update()
	{
		// After a removal, i-- re-examines the slot the next item moved into. For [A, B] with A
		// Valid, A is removed, i goes to -1, and the loop then checks B at index 0.
		for (int i = 0; i < pendingDownloadings.Count; i++)
		{
			if(pendingDownloadings[i].status == Resource.Status.Valid)
			{
				StartCoroutine(LoadTextureFromResource(pendingDownloadings[i]));
				pendingDownloadings.Remove(pendingDownloadings[i]);
				i--;
			}
		}
	}
	
	/// <summary>
	/// Linear search that returns the first resource whose list holds the callback.
	/// </summary>
	private Resource getResourceFromCallback(Texture2DLoadedCallback callback)
	{
		Dictionary<Resource, List<Texture2DLoadedCallback>>.Enumerator res_eunmerator = dictResourceToCallback.GetEnumerator();
		
		while (res_eunmerator.MoveNext())
		{
			if(res_eunmerator.Current.Value.Contains(callback))
			{
				return res_eunmerator.Current.Key;
			}
		}
		
		return null;
	}
	
	public void ReleaseTexture(Texture2DLoadedCallback callback)
	{
		Resource r = getResourceFromCallback(callback);
		
		if(r == null)
		{
			return;
		}
		
		dictResourceToCallback[r].Remove(callback);
		
		if(dictResourceToCallback[r].Count < 1)
		{
			dictResourceToCallback.Remove(r);
			if(dictResourceToTexture.ContainsKey(r))
			{
				GameObject.DestroyImmediate(dictResourceToTexture[r]);
				dictResourceToTexture.Remove(r);
			}
			
			if(pendingDownloadings.Contains(r))
			{
				pendingDownloadings.Remove(r);
			}
		}
	}
	
	private System.Collections.IEnumerator LoadTextureFromResource(Resource r)
	{
		// Exits when every callback was released before the coroutine started.
		if(!dictResourceToCallback.ContainsKey(r))
		{
			yield break;
		}
		
		// get path
		string path = r.LocalPath;
		WWW www = new WWW("file://" + path);
		yield return www;
		
		// Load the UI file.
		Texture2D tex = null;
		if(www.error != null)
		{
			Logger.LogError(this, "Could not load UI texture: " + path);
		}
		else
		{
			tex = www.texture as Texture2D;
			
			if(tex != null)
			{
				// Apply(false, true) later makes the texture unreadable from scripts after upload.
				tex.filterMode = FilterMode.Bilinear;
				tex.wrapMode = TextureWrapMode.Clamp;
				
				// Create compressed ETC texture.
				tex.Compress(true);
				
				// Upload to GPU, so it can free up memory on the CPU.
				tex.Apply(false, true);
			}
		}
		
		//Properly dispose www after everything is done.
		www.Dispose();
		
		// Push Icon in list without moving on to the next entry.
		if(!dictResourceToCallback.ContainsKey(r)) 
		{
			// Every callback was released during the load, so nothing keeps the texture.
			GameObject.DestroyImmediate(tex);
		}
		else
		{
			// Callbacks receive null when the file failed to load.
			dictResourceToTexture.Add(r, tex);
			
			foreach (Texture2DLoadedCallback t in dictResourceToCallback[r])
			{
				t(tex);
			}
		}
	}
	
	/// <summary>
	/// Callbacks are dropped without notice, so a later ReleaseTexture call finds nothing and
	/// returns.
	/// </summary>
	public void FreeAllTextures()
	{
		Dictionary<Resource, Texture2D>.Enumerator resEunmerator = dictResourceToTexture.GetEnumerator();
		while (resEunmerator.MoveNext())
		{
			GameObject.DestroyImmediate(resEunmerator.Current.Value);
		}
		
		dictResourceToTexture.Clear();
		dictResourceToCallback.Clear();
		pendingDownloadings.Clear();
	}
}
