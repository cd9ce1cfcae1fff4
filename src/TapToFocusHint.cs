/*
 * While no page is active, pulses a hint widget in and out. Each time the object is enabled it
 * starts invisible, and it animates only when the play screen UI is set to be visible.
 */
using UnityEngine;
using System.Collections;

public class TapToFocusHint : MonoBehaviour
{
	public float FadeTime = 3.0f;
	public float VisibleTime = 5.0f;
	public float InvisibleTime = 8.0f;

	void OnEnable()
	{
		GetComponent<UIWidget>().alpha = 0.0f;

		if(AppSettings.Instance.playScreenAppUIVisible)
		{
			StartCoroutine(FadeLoop());
		}
	}
	
	IEnumerator FadeLoop()
	{
		while (true)
		{
			if (ColARManager.Instance.ActivePage == null)
			{
				TweenAlpha ta = TweenAlpha.Begin(gameObject, FadeTime, 1.0f, 0.0f);
				ta.from = 0.0f;
				ta.method = UITweener.Method.EaseIn;
				ta.style = UITweener.Style.Once;

				float t = RealTime.time;
				// With the defaults, a cycle is 3+5 seconds fading in and showing, then 3+8 fading
				// out and hidden, plus the 2-second wait below: 21 seconds in all.
				while (RealTime.time - t < (FadeTime + VisibleTime))
				{
					yield return new WaitForEndOfFrame();
				}

				ta = TweenAlpha.Begin(gameObject, FadeTime, 0.0f, 0.0f);
				ta.from = 1.0f;
				ta.method = UITweener.Method.EaseIn;
				ta.style = UITweener.Style.Once;

				t = RealTime.time;
				while (RealTime.time - t < (FadeTime + InvisibleTime))
				{
					yield return new WaitForEndOfFrame();
				}
			}

			// While a page is active, the loop only waits here and checks again every two seconds.
			float _t = RealTime.time;
			while (RealTime.time - _t < 2.0f)
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}
}
