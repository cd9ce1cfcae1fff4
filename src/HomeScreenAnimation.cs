/*
 * Feeds a home-screen preview. While rendering is enabled, a camera draws into a temporary 512x256
 * render texture shown on a UI texture. The last coloring of one hard-coded page, resized to
 * 256x256, is put on a material and a page texture, with the default texture as fallback. The
 * register and deregister handlers swap subscriptions with each other, so the texture is reapplied
 * whenever that page registers again.
 */
using UnityEngine;

public class HomeScreenAnimation : MonoBehaviour {
	public Camera homeScreenRenderingCamera;
	public Material materialToTexture;
	public Texture2D defaultTexture;
	public UITexture uiTextureToTexture;
	public UITexture pageTexture;
	
	private RenderTexture rt;
	private bool renderingEnabled = false;
	
	private Texture2D resizedTex;

	private void ApplyTexture() {
		ColARPage p = ColARManager.Instance.FindPageByCode("pukeko") as ColARPage;
		
		if(p != null) {
			Texture2D tex = p.GetLastTexture();

			// Only one resized copy is kept; the previous one is destroyed before it is replaced.
			if (resizedTex != null) Destroy(resizedTex);
			resizedTex = Utility.ResizeTexture(tex, new Vector2(256, 256), false);
			Destroy(tex);
		}
		
		if(resizedTex != null) {
			materialToTexture.mainTexture = resizedTex;
			pageTexture.mainTexture = resizedTex;
		} else {
			materialToTexture.mainTexture = defaultTexture;
			pageTexture.mainTexture = defaultTexture;
		}
	}
	
	public void SetRenderingEnabled(bool e) {
		renderingEnabled = e;
		// rt doubles as the flag that a render texture is held, so repeated calls with the same
		// value neither allocate nor release twice.
		if(renderingEnabled && rt == null) {
			rt = RenderTexture.GetTemporary(512, 256, 24);
			uiTextureToTexture.mainTexture = rt;
			homeScreenRenderingCamera.targetTexture = rt;
		} else if (!renderingEnabled && rt != null) {
			RenderTexture.ReleaseTemporary(rt);
			rt = null;
		}
		
		homeScreenRenderingCamera.enabled = renderingEnabled;
		
		if(renderingEnabled) {	
			ApplyTexture();
		} else {
			if(resizedTex != null) Destroy(resizedTex);
		}
	}
	
	
	
	/////// note certain pages we keep around and only rerender to texture when requested
	/////// thus we need to have logic which will render out when they are needed
	private void Awake() {
		ColARManager.Instance.OnPageRegistered += HandleOnPageRegistered;
	}
	
	private void HandleOnPageRegistered(ColARTarget page) {
		if(page.PageCode == "pukeko") {
			ApplyTexture();
			ColARManager.Instance.OnPageDeregistered += HandleOnPageDeregistered;
			ColARManager.Instance.OnPageRegistered -= HandleOnPageRegistered;
		}
	}

	
	private void HandleOnPageDeregistered(ColARTarget page) {
		if(page.PageCode == "pukeko") {
			materialToTexture.mainTexture = defaultTexture;
			pageTexture.mainTexture = defaultTexture;
			ColARManager.Instance.OnPageDeregistered -= HandleOnPageDeregistered;
			ColARManager.Instance.OnPageRegistered += HandleOnPageRegistered;
		}
	}
}
