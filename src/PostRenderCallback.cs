/*
 * Hands the target texture of this object's camera to one registered callback after each render of
 * that camera.
 */
using UnityEngine;

public class PostRenderCallback : MonoBehaviour
{
	public delegate void CallBack(RenderTexture RT);
	CallBack cb;
    Camera c;

	void Start()
	{
        c = GetComponent<Camera>();
    }

	/// <summary>
	/// Replaces any earlier callback, since only one is held.
	/// </summary>
	public void RegisterCallback(CallBack _cb)
	{
		cb = _cb;
	}

	public void OnPostRender()
	{
		if (cb != null)
			cb (c.targetTexture);
	}
}
