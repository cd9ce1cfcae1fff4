/*
 * Relays parameterless calls, such as animation events, to the linked SharkInteraction to toggle
 * the indicator and play bite sounds.
 */
using UnityEngine;
public class SharkAnimationEvents : MonoBehaviour {
    public SharkInteraction sharkInteraction;
    public void ShowIndicator() {
        sharkInteraction.SetIndicatorActive(true);
    }

    public void HideIndicator() {
        sharkInteraction.SetIndicatorActive(false);
    }

    public void SharkBite() {
        sharkInteraction.Bite();
    }

    public void SharkBiteResult() {
        sharkInteraction.BiteResult();
    }
}
