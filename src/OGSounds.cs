/*
 * Plays a clip once as a one-shot at the world origin.
 */
using UnityEngine;

public class OGSounds : MonoBehaviour
{
	public void PlaySound(AudioClip clip)
	{
		AudioSource.PlayClipAtPoint(clip, Vector3.zero);
	}
}
