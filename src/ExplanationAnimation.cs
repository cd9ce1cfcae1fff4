/*
 * Plays an intro animation as a coroutine started from Start. It first resets the pages, hands and
 * device groups to fixed poses and waits while StartPaused is set. It then slides the drawing
 * hands up and, over about four seconds, fills the colored texture while curves drive the hand,
 * pencil and other hand. At the end it tweens the hands away, shrinks the pages and slides the
 * device group in. Finally it shows the character render plane and destroys the drawing hands and
 * this component.
 */
using UnityEngine;
using System.Collections;

public class ExplanationAnimation : MonoBehaviour {
	public GameObject pagesGroup;
	public GameObject drawingHandsGroup;
	public UITexture coloredTexture;
	public Transform coloringHand;
	public AnimationCurve sideToSideCurve;
	public UITexture pencilTexture;
	public Gradient pencilColorOverTime;
	public Vector3 handStartPos, handStopPos;
	public Transform pencil;
	public AnimationCurve pencilJitterCurve;
	public Transform otherHand;
	public AnimationCurve otherHandMovementCurve;
	public GameObject deviceAndHandsGroup;
	public GameObject characterRTTPlane;
	public GameObject character;
	
	public bool StartPaused;
	
	void Start () {
		// PingPong wrapping lets the jitter and other-hand curves be sampled past their key range
		// (t*5 and t*2 below) and swing back and forth instead of clamping at the end value.
		pencilJitterCurve.postWrapMode = WrapMode.PingPong;
		pencilJitterCurve.preWrapMode = WrapMode.PingPong;		
		otherHandMovementCurve.postWrapMode = WrapMode.PingPong;
		otherHandMovementCurve.preWrapMode = WrapMode.PingPong;
		
		StartCoroutine(DoExplanationAnimation());
	}
	
	private IEnumerator DoExplanationAnimation() {
		pencilTexture.color = pencilColorOverTime.Evaluate(0);
		characterRTTPlane.SetActive(false);
		// set initial state
		float t = 0;
		coloredTexture.fillAmount = 0;
		pagesGroup.transform.localScale = Vector3.one;
		coloringHand.localRotation = Quaternion.AngleAxis(15, Vector3.forward);
		coloringHand.localPosition = handStartPos;
		deviceAndHandsGroup.transform.localPosition = new Vector3(0, -380, 0);
		drawingHandsGroup.transform.localPosition = new Vector3(0, -380, 0);
		
		// StartPaused is re-read every frame, so another script can clear it to release the
		// animation.
		yield return new WaitWhile(()=>StartPaused);
		
		// display hands
		yield return new WaitForSeconds(1.0f);
		TweenPosition.Begin(drawingHandsGroup, 0.5f, new Vector3(0, -32, 0));
		
		// wait until children finished moving
		yield return new WaitForSeconds(0.45f);
		
		// perform coloring animation
		while(t < 1) {
			coloredTexture.fillAmount = t;
			pencilTexture.color = pencilColorOverTime.Evaluate(t);
			float wi = sideToSideCurve.Evaluate(t);
			coloringHand.localRotation = Quaternion.AngleAxis(15-(wi*50), Vector3.forward);
			coloringHand.localPosition = Vector3.Lerp(handStartPos, handStopPos, t);
			pencil.localRotation = Quaternion.AngleAxis(-9.75f + pencilJitterCurve.Evaluate(t*5)*10, Vector3.forward);
			otherHand.localRotation = Quaternion.AngleAxis(11 + otherHandMovementCurve.Evaluate(t*2)*10, Vector3.forward);
			// At 0.25 per second of deltaTime, t runs from 0 to 1 in about four seconds, roughly
			// 240 frames at 60 fps, and the loop exits with t at or just above 1.
			t += Time.deltaTime * 0.25f;
			
			yield return new WaitForEndOfFrame();
		}
		
		// remove hands, shrink down and move up
		coloredTexture.fillAmount = 1;
		pencilTexture.color = pencilColorOverTime.Evaluate(1);
		
		TweenPosition.Begin(drawingHandsGroup, 0.5f, new Vector3(0, -250, 0));
		
		yield return new WaitForSeconds(0.5f);
		
		TweenScale.Begin(pagesGroup, 0.25f, new Vector3(.85f, .85f, 1)).method = UITweener.Method.EaseInOut;
		
		yield return new WaitForSeconds(0.5f);
		
		TweenPosition.Begin(deviceAndHandsGroup, 0.5f, new Vector3(0, 0, 0));
		
		yield return new WaitForSeconds(0.75f);
		
		characterRTTPlane.SetActive(true);
		
		// remove ourselves
		Destroy(drawingHandsGroup);
		Destroy(this);
		Resources.UnloadUnusedAssets();
	}
}
