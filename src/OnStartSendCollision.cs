/*
 * Triggers the nearest EffectSettings collision handler once on Start and again on each later
 * enable, with an empty CollisionInfo.
 */
using UnityEngine;

public class OnStartSendCollision : MonoBehaviour
{
    private EffectSettings effectSettings;
    private bool isInitialized;

    void Start ()
    {
        GetEffectSettingsComponent(transform);
        effectSettings.OnCollisionHandler(new CollisionInfo());
        isInitialized = true;
    }

    /// <summary>
    /// Walks up the ancestors, searching each one's children, until an EffectSettings is found; if
    /// none turns up, effectSettings stays null.
    /// </summary>
    void GetEffectSettingsComponent(Transform tr)
    {
        Transform parent = tr.parent;
        if (parent != null)
        {
            effectSettings = parent.GetComponentInChildren<EffectSettings>();
            if (effectSettings == null)
            {
                GetEffectSettingsComponent(parent.transform);
            }         
        }
    }

    void OnEnable()
    {
        // OnEnable runs before Start on the first enable, so the flag keeps that first activation
        // from firing twice.
        if(isInitialized) effectSettings.OnCollisionHandler(new CollisionInfo());
    }
}
