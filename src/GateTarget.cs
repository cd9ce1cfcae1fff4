/*
 * A tappable target for the parental gate. Pressing it selects it, turning it red, scaling it to
 * 1.2 and stamping EnterTime. Releasing it, or dragging off it, deselects it. Each change is
 * raised through OnGateTargetSelected, which ParentalGatePanel uses to time how long the target is
 * held. TargetReset restores the neutral state before each challenge. ChallengeOver sets the
 * resting colour and disables the collider, so the target can't be pressed again until the next
 * reset.
 */
using UnityEngine;

public class GateTarget : MonoBehaviour
{
    public string targetName;
    public string localizeKey;

    private UITexture tex;
    /// <summary>
    /// Colour that Select(false) returns to: white normally, green after a won challenge.
    /// </summary>
    private Color defaultColor = Color.white;

    public delegate void GateTargetSelectionHandler(GateTarget gt, bool selected);

    public event GateTargetSelectionHandler OnGateTargetSelected;

    public bool Selected { get; private set; }
    public float EnterTime { get; private set; }

    private void Awake()
    {
        UIEventListener.Get(gameObject).onPress += HandleTargetPress;
        tex = GetComponent<UITexture>();

        TargetReset();
    }

    void HandleTargetPress(GameObject sender, bool state)
    {
        Debug.Log("Target: " + sender.name + ", State: " + state);
        if (state)
        {
            TargetEnter();
        }
        else
        {
            TargetLeave();
        }
    }

    public void Update()
    {
        // Ensure that the target is deselected if user drags their finger away from it, since touching down doesn't move mouse into new Collider (!)
        if (Selected && UICamera.lastHit.collider != GetComponent<Collider>())
        {
            TargetLeave();
        }
    }

    public void TargetReset()
    {
        Selected = false;
        // The short tween replaces any scale tween still running from Select, and the direct
        // assignment then applies the unit scale at once.
        TweenScale.Begin(gameObject, 0.01f, Vector3.one);
        transform.localScale = Vector3.one;
        defaultColor = Color.white;
        tex.color = defaultColor;
        // Re-enables the collider that ChallengeOver turned off.
        GetComponent<Collider>().enabled = true;
    }

    public void TargetEnter()
    {
        Select(true);
        // RealTime.time is what ParentalGatePanel.Update subtracts from to measure the hold.
        EnterTime = RealTime.time;
        if(OnGateTargetSelected != null)
        {
            OnGateTargetSelected(this, true);
        }
    }

    private void Select(bool s)
    {
        Selected = s;
        tex.color = Selected ? Color.red : defaultColor;
        TweenScale.Begin(gameObject, 0.1f, Vector3.one * (Selected ? 1.2f : 1f));
    }

    public void TargetLeave()
    {
        Select(false);
        if (OnGateTargetSelected != null)
        {
            OnGateTargetSelected(this, false);
        }
    }

    public void ChallengeOver(bool success)
    {
        defaultColor = success ? Color.green : Color.white;
        Select(false);
        GetComponent<Collider>().enabled = false;
    }
}
