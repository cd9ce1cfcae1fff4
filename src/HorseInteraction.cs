/*
 * Each frame this reads the horse animator's base-layer state to set idle flags, enable or disable
 * touch points and start or stop the snoring loop. Touches come in through QuiverTouchEvent, which
 * raycasts against the Default layer and maps the touched point to a trigger sent to both
 * animators, plus a sound. The belly and lying-head reactions use the flags from the last Update,
 * so they follow the state seen on the previous frame.
 */
using UnityEngine;

public class HorseInteraction : MonoBehaviour {
    [Header("Animations")]
    public Animator horseAnim;
    public Animator butterflyAnim;

    [Header("Touch Points")]
    public GameObject headTouchPoint;
    public GameObject neckTouchPoint;
    public GameObject buttTouchPoint;
    public GameObject footTouchPoint;
    public GameObject bellyTouchPoint;

    [Header("Sound Effects")]
    public AudioClip[] neighClips;
    public AudioClip snortClip;
    public AudioClip kickClip;
    public AudioClip shakeButtClip;
    public AudioSource snoringAudio;

    private bool standingIdle;
    private bool sleepingIdle;
    private bool lyingIdle;

    void Update() {
        // Only layer 0 is read. At most one of the three flags can be true, because the current
        // state has a single name.
        standingIdle = horseAnim.GetCurrentAnimatorStateInfo(0).IsName("standing idle");
        lyingIdle = horseAnim.GetCurrentAnimatorStateInfo(0).IsName("lie down idle");
        sleepingIdle = horseAnim.GetCurrentAnimatorStateInfo(0).IsName("sleeping idle");

        // Neck, butt and foot can only be hit while standing idle, because inactive objects take
        // no raycast hits. The head and belly points stay active.
        neckTouchPoint.SetActive(standingIdle);
        buttTouchPoint.SetActive(standingIdle);
        footTouchPoint.SetActive(standingIdle);

        // The isPlaying checks keep the clip from restarting every frame while sleeping idle.
        if(sleepingIdle && !snoringAudio.isPlaying) {
            snoringAudio.Play();
        }
        if(!sleepingIdle && snoringAudio.isPlaying) {
            snoringAudio.Stop();
        }
    }

    /// <summary>
    /// Both animators receive the same trigger name on every touch.
    /// </summary>
    void SetTrigger(string t) {
        horseAnim.SetTrigger(t);
        butterflyAnim.SetTrigger(t);
    }

    void PlaySound(AudioClip clip) {
        if(clip == null) return;

        NGUITools.PlaySound(clip);
    }

    void PlayNeighSound() {
        // The integer Random.Range excludes its upper bound. With 3 clips the index is 0, 1 or 2.
        PlaySound(neighClips[Random.Range(0, neighClips.Length)]);
    }

    void QuiverTouchEvent(Vector2 touchPos) {
        Ray ray = Camera.main.ScreenPointToRay(touchPos);
        RaycastHit hit;
        // Shifting 1 by the layer index builds a mask, so only colliders on the Default layer
        // count.
        if(Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default"))) {
            Debug.Log(hit.collider.name);
            GameObject hitObj = hit.collider.gameObject;
            // These checks are separate ifs, so a head touch while lying or sleeping fires both
            // Shake Head with a snort and Sleep.
            if(hitObj == headTouchPoint) {
                SetTrigger("Shake Head");
                PlaySound(snortClip);
            }
            if(hitObj == neckTouchPoint) {
                SetTrigger("Rear");
                PlayNeighSound();
            }
            if(hitObj == buttTouchPoint) {
                SetTrigger("Shake Butt");
                PlaySound(shakeButtClip);
            }
            if(hitObj == footTouchPoint) {
                SetTrigger("Kick");
                PlaySound(kickClip);
            }
            if((standingIdle || lyingIdle || sleepingIdle) && hitObj == bellyTouchPoint) {
                SetTrigger("Up and Down");
                // Snoring is stopped here directly rather than waiting for Update to see the state
                // leave sleeping idle.
                snoringAudio.Stop();
            }
            if((lyingIdle || sleepingIdle) && hitObj == headTouchPoint) {
                SetTrigger("Sleep");
            }
        }
    }
}
