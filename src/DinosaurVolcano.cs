/*
 * Runs an eruption when a touch ray hits the volcano. VolcanicActivity ramps smoke, fire and light
 * up, holds, then ramps them back down, with rocks emitting only during the rise and hold. The
 * coroutine changes only the smokeRate and fireRate fields, and Update copies them into the
 * particle emission every frame. volcanoActive blocks a second eruption until the first one ends,
 * about six seconds later.
 */
using UnityEngine;
using System.Collections;

public class DinosaurVolcano : MonoBehaviour {

    bool volcanoActive = false;

    public ParticleSystem smokePS;
    public ParticleSystem firePS;
    float smokeRate;
    float fireRate;

    public ParticleSystem[] rocksPS;

    public Light fireLight;

    public AudioSource rumbleAudio;

    /// <summary>
    /// Only the constant maximum of the emission rate is changed, and the rate is written back
    /// through the module.
    /// </summary>
    void SetPSRate(ParticleSystem ps, float rate) {
        var rateMod = ps.emission;
        var rateData = rateMod.rate;
        rateData.constantMax = rate;
        rateMod.rate = rateData;
    }

    void Start() {
        this.smokeRate = 5f;
        this.fireRate = 0f;
        this.fireLight.intensity = 0f;
        // At rest, rocks do not emit, smoke runs at a low rate of 5, there is no fire and the
        // light is dark.
        EnableRocks(false);
    }

    void EnableRocks(bool e) {
        foreach (var rock in rocksPS) {
            var rateMod = rock.emission;
            rateMod.enabled = e;
        }
    }

    void Update() {
        SetPSRate(this.smokePS, this.smokeRate);
        SetPSRate(this.firePS, this.fireRate);
    }

    void VolcanoTouched() {
        Debug.Log("Volcano touched");

        if (this.volcanoActive) return;

        StartCoroutine(VolcanicActivity());
    }

    IEnumerator VolcanicActivity() {
        this.volcanoActive = true;

        var smokeEmission = this.smokePS.emission;
        var fireEmission = this.firePS.emission;

        this.rumbleAudio.Play();

        EnableRocks(true);
        var endTime = Time.timeSinceLevelLoad + 2.0f;
        while (endTime > Time.timeSinceLevelLoad) {
            // At these speeds smoke rises from 5 to 100 in about 0.95 s, fire reaches 20 in 0.4 s
            // and the light reaches 1 in 0.2 s. Each target is reached well inside the 2 s window.
            this.smokeRate = Mathf.MoveTowards(this.smokeRate, 100f, Time.deltaTime * 100f);
            this.fireRate = Mathf.MoveTowards(this.fireRate, 20f, Time.deltaTime * 50f);
            this.fireLight.intensity = Mathf.MoveTowards(this.fireLight.intensity, 1f, Time.deltaTime * 5f);

            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(2f);

        EnableRocks(false);
        endTime = Time.timeSinceLevelLoad + 2.0f;
        while (endTime > Time.timeSinceLevelLoad) {
            this.smokeRate = Mathf.MoveTowards(this.smokeRate, 5f, Time.deltaTime * 100f);
            this.fireRate = Mathf.MoveTowards(this.fireRate, 0f, Time.deltaTime * 50f);
            this.fireLight.intensity = Mathf.MoveTowards(this.fireLight.intensity, 0f, Time.deltaTime * 5f);

            yield return new WaitForEndOfFrame();
        }

        this.volcanoActive = false;
    }

    void QuiverTouchEvent(Vector2 touchPos) {
        Ray ray = Camera.main.ScreenPointToRay(touchPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default"))) {
            GameObject target = hit.collider.gameObject;
            if (target == gameObject) {
                VolcanoTouched();
            }
        }
    }
}
