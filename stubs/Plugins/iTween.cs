// Stand-in for iTween: MoveTo moves the object over time (at the given speed, cubic in-out) and then sends its oncomplete message.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	// Only the ease and loop types the callers use; the tween always eases cubic in-out and never loops.
	public enum EaseType { easeInOutCubic }
	public enum LoopType { none }

	Vector3 from, to;
	float duration, elapsed;
	bool local, orientToPath;
	string onComplete;

	public static void MoveTo(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.local = args.ContainsKey("islocal") && (bool)args["islocal"];
		tween.orientToPath = args.ContainsKey("orienttopath") && (bool)args["orienttopath"];
		tween.onComplete = args["oncomplete"] as string;
		tween.from = tween.local ? target.transform.localPosition : target.transform.position;
		tween.to = (Vector3)args["position"];
		tween.duration = args.ContainsKey("speed") ? Vector3.Distance(tween.from, tween.to) / System.Convert.ToSingle(args["speed"]) : 1f;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		float eased = t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 3f) / 2f;
		Vector3 before = transform.position, position = Vector3.LerpUnclamped(from, to, eased);
		if (local)
			transform.localPosition = position;
		else
			transform.position = position;
		Vector3 moved = transform.position - before;
		if (orientToPath && moved.sqrMagnitude > 0f)
			transform.rotation = Quaternion.LookRotation(moved);
		if (t < 1f)
			return;
		Destroy(this);
		if (onComplete != null)
			gameObject.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
	}
}
