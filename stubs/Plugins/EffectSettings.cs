// Stand-in for the effects pack's EffectSettings and CollisionInfo: a collision handed in is passed on to the effect's listeners.
using System;
using UnityEngine;

public class CollisionInfo : EventArgs { }

public class EffectSettings : MonoBehaviour
{
	public event EventHandler<CollisionInfo> CollisionEnter;

	public void OnCollisionHandler(CollisionInfo e) { CollisionEnter?.Invoke(this, e); }
}
