/*
 * On press, encodes the active page's extracted texture as PNG and posts it as a form file to the
 * configured favorite upload URL. The collider is disabled and the sprite dimmed until the request
 * ends, so the button can't retrigger.
 */
using UnityEngine;
using System;
using System.Collections;

public class FavoriteUploader : MonoBehaviour {
	
	#region Unity methods
	
	void Start () {
		
	}
	
	void Update () {
		
	}
	void OnPress(bool state) {
		if(state) {
			StartCoroutine(UploadCo());
		}
	}
	#endregion
	
	private IEnumerator UploadCo() {
		GetComponent<Collider>().enabled = false;
		GetComponent<UISprite>().alpha = 0.5f;
		
		Logger.Log(this,"Uploading favorite image to server");
		
		
		// DO THE UPLOADING
		ColARPage p = ColARManager.Instance.ActivePage as ColARPage;
		if(p == null) {
			Logger.Log(this,"Can't upload favorite, no active page");
		} else {
			Texture2D tex = p.ExtractedTexture;
			if(tex == null) {
				Logger.Log(this,"Can't upload favourite, no texture");
			} else {
				byte[] bytes = tex.EncodeToPNG();
				
				WWWForm form = new WWWForm();
				// The file name joins the page code and the current tick count, so repeated
				// uploads of one page get distinct names.
				form.AddBinaryData("file", bytes, p.PageCode + "_" + DateTime.Now.Ticks.ToString() + ".png", "image/png");
				
				WWW w = new WWW(AppSettings.Instance.favoriteUploadURL, form);
				
				yield return w;
			}
		}
		
		GetComponent<Collider>().enabled = true;
		GetComponent<UISprite>().alpha = 1f;
	}
	
}
