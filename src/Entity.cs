/*
 * Base for moving objects that report to an OGGame. Hit removes the object at once, while Caught
 * clears alive and runs Death, which shrinks it toward its parent's origin before destroying it.
 */
using UnityEngine;
using System.Collections;

public class Entity : MonoBehaviour
{
	public OGGame game;
	public bool alive;
	public Collider lastHitCollider;

	// At the end of all life cycles, we need to scale objects down.
	public float deathTime = 0.25f;
	public float speed = 1f;

	public virtual void Hit ()
	{
		alive = false;
		Destroy(gameObject);
	}

	public virtual void Caught ()
	{
		alive = false;
		StartCoroutine(Death());
	}

	public void DisableColliders()
	{
		Collider[] cols = GetComponentsInChildren<Collider>();
		foreach(Collider c in cols)
		{
			c.enabled = false;
		}
	}

	protected virtual void CheckOutOfRange()
	{

	}

	public void Die()
	{
		Destroy(gameObject);
	}

	IEnumerator Death()
	{
		float t = deathTime;
		Vector3 s = transform.localScale;

		while(t > 0f)
		{
			// Scale falls linearly with time left: with deathTime 0.25 and t at 0.125, the object
			// is at half its starting size.
			float d = t / deathTime;
			transform.localScale = s * d;
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, Vector3.zero, 4f * Time.deltaTime);

			t -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		Destroy(gameObject);
	}
}
