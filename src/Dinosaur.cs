/*
 * FootDown and Roar each pick a random clip from their array and play it at the dinosaur's
 * position through PlayClipAt, which uses a short-lived audio object.
 */
using UnityEngine;

public class Dinosaur : MonoBehaviour {

    public AudioClip[] footPrintClips;
    public AudioClip[] roarClips;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    void FootDown() {
        PlayClipAt(footPrintClips[Random.Range(0, footPrintClips.Length)], transform.position);
    }

    void Roar() {
        PlayClipAt(roarClips[Random.Range(0, roarClips.Length)], transform.position);
    }

    /// <summary>
    /// Doppler is turned off, and the temporary object is destroyed after clip.length seconds.
    /// </summary>
    AudioSource PlayClipAt(AudioClip clip, Vector3 pos) {
        var tempGO = new GameObject("TempAudio");
        tempGO.transform.position = pos;
        var aSource = tempGO.AddComponent<AudioSource>();
        aSource.clip = clip;
        aSource.dopplerLevel = 0.0f;
        aSource.Play();
        Destroy(tempGO, clip.length);
        return aSource;
    }
}
