using UnityEngine;

/// <summary>
/// NGUI rotation tween that turns the object's local rotation along the shortest arc, so a button
/// turned from 270 to 0 degrees goes 90 degrees forward instead of 270 back.
/// </summary>
public class TweenRotationNearest : UITweener
{
	public Quaternion from = Quaternion.identity;
	public Quaternion to = Quaternion.identity;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Slerp(from, to, factor);
	}

	public static TweenRotationNearest Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotationNearest comp = UITweener.Begin<TweenRotationNearest>(go, duration);
		comp.from = go.transform.localRotation;
		comp.to = rot;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
