/*
 * Makes a crow fly off when anything enters its trigger. It disables its collider, plays a sound
 * and the crow's impact animation, waits 0.3 seconds, drifts along the crow's forward direction
 * for 4 seconds, then destroys itself.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The murph fence crow.
/// </summary>
public class MurphyFenceCrow : MonoBehaviour
{
    public GameObject crow;
    public AudioClip crowClip;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        StartCoroutine(CrowFly());
    }

    IEnumerator CrowFly()
    {
        // Disabling the collider first keeps further trigger entries from starting a second
        // flight.
        GetComponent<Collider>().enabled = false;
        AudioSource.PlayClipAtPoint(crowClip, transform.position);
        crow.GetComponent<Animator>().SetTrigger("impact");
        yield return new WaitForSeconds(0.3f);

        float t = 0;
        float flyTime = 4;
        while(t < flyTime)
        {
            transform.Translate(crow.transform.forward * 2.0f * Time.deltaTime, Space.World);
            t += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        Destroy(gameObject);
    }
}
