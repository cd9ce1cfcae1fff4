/*
 * Scales its object by screen shape, recomputing whenever width or height changes, including the
 * first frame.
 */
using UnityEngine;

public class OGScaleAdjuster : MonoBehaviour 
{
    float lastWidth;
    float lastHeight;
	
	static float aspect16x9 = 16.0f/9.0f;
	static float aspect4x3 = 4.0f/3.0f;
	
	public float scaleAt16x9 = 7.0f;
	public float scaleAt4x3 = 9.5f;
	
	void ApplyScale()
	{
		lastWidth = Screen.width;
		lastHeight = Screen.height;
		
		float aspect = lastHeight / lastWidth;
		
		// Height over width: 1080x1920 gives 1.78, factor 0, scale 7; 1536x2048 gives 1.33, factor
		// 1, scale 9.5; values beyond are clamped.
		float factor = Mathf.InverseLerp(aspect16x9, aspect4x3, aspect);
		
		float scale = Mathf.Lerp(scaleAt16x9, scaleAt4x3, factor);
		
		transform.localScale = new Vector3(scale, scale, scale);
	}
	
	void Update() 
	{
		if (lastWidth != Screen.width || lastHeight != Screen.height) {
			ApplyScale();
		}
	}
}
