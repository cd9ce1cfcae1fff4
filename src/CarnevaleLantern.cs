/*
 * Draws the power lantern. Update clamps the public strength to 0-1, eases a smoothed copy toward
 * it at 2 per second and writes that copy to the lantern material's _LanternStrength. Sparkle and
 * Burst start coroutines that drive their overlay texture's alpha along a curve for the given
 * duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarnevaleLantern : MonoBehaviour 
{
    public UITexture lanternTexture;
    public UITexture lanternSparkleTexture;
    public UITexture lanternBurstTexture;

    // Strength is 0-1
    public float strength;
    /// <summary>
    /// Eased copy of strength, so on screen a drop from 1 to 0 takes 0.5 s.
    /// </summary>
    float smoothStrength;

    public AnimationCurve sparkleCurve = AnimationCurve.Linear(0,0, 1,1);
    public AnimationCurve burstCurve = AnimationCurve.Linear(0,0, 1,1);

    void Start()
    {
        lanternBurstTexture.alpha = 0f;
        lanternSparkleTexture.alpha = 0f;
    }

    void Update () 
    {
        strength = Mathf.Clamp01(strength);

        smoothStrength = Mathf.MoveTowards(smoothStrength, strength, Time.deltaTime * 2f);
        // The material is reached through NGUI's draw call, which can be null; the write waits
        // until both the draw call and its material exist.
        if(lanternTexture.drawCall != null && lanternTexture.drawCall.dynamicMaterial != null)
        {
            lanternTexture.drawCall.dynamicMaterial.SetFloat("_LanternStrength", smoothStrength);
        }
    }

    public void Sparkle(float duration)
    {
        StartCoroutine(SparkleCo(duration));
    }

    IEnumerator SparkleCo(float duration)
    {
        float t = 0f;

        while(t < duration)
        {
            float e = t / duration;
            float s = sparkleCurve.Evaluate(e);

            lanternSparkleTexture.alpha = s;
            t += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
    }

    public void Burst(float duration)
    {
        StartCoroutine(BurstCo(duration));
    }

    IEnumerator BurstCo(float duration)
    {
        float t = 0f;

        while(t < duration)
        {
            float e = t / duration;
            float s = burstCurve.Evaluate(e);

            lanternBurstTexture.alpha = s;
            t += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
    }
}
