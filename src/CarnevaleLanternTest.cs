/*
 * Lets the lantern shader be tuned by hand: the slider value goes straight to _LanternStrength,
 * and the label shows that value scaled by 0.8 along with the 0.2-wide band it falls in.
 */
using UnityEngine;

public class CarnevaleLanternTest : MonoBehaviour {

    public UITexture lanternTexture;
    public UISlider strengthSlider;
    public UILabel strengthLabel;

    void Start()
    {
    }

    void Update () 
    {
        float strength = strengthSlider.value;

        if(lanternTexture.drawCall != null && lanternTexture.drawCall.dynamicMaterial != null)
        {
            lanternTexture.drawCall.dynamicMaterial.SetFloat("_LanternStrength", strength);
        }

        strength *= 0.8f;

        // a is the lower edge of the band, b is the upper edge capped at 1, and e is the position
        // within the band; for example, slider 0.625 gives strength 0.5, a 0.4, b 0.6 and e 0.5.
        float a = Mathf.Floor(strength * 4.99f) * 0.2f;
        float b = Mathf.Clamp(a + 0.2f, 0, 1);
        float e = (strength - a) / (b - a);

        strengthLabel.text = "Strength: " + strength + "\nA: " + a + "\nB: " + b + "\nE: " + e;
    }
}
