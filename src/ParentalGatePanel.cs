/*
 * A modal gate that asks the user to press and hold the named target among up to three shown at
 * random. ShowParentalGate stores the callback, shows the panel and sets up a new challenge.
 * GateTarget events set currentTarget, and Update ends the challenge once it has been held for
 * HoldDuration seconds. The challenge is won only if the held target is the desired one. Releasing
 * the held target, or pressing the backdrop, ends it as a failure. ChallengeOver marks the
 * targets, and DelayedClose hides the panel and invokes the callback a single time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ParentalGatePanel : MonoBehaviour
{
    #region Nested Classes/Enums

    public enum GatedAccessType
    {
        ExternalSite,
        InAppPurchase,
        InAppPurchaseRefresh,
        SocialSharing,
        Printing,
        SupportEmail,
        ClearCache
    }

    #endregion

    public GameObject panelContentsGO;
    public GameObject fullscreenCollider;
    public UILabel challengeMessageLabel;

    private GateTarget[] targets;
    private Vector3[] positions;

    /// <summary>
    /// Seconds a target must stay pressed; for example, pressed at 10.0, it is decided at 12.0 or
    /// later.
    /// </summary>
    private static readonly float HoldDuration = 2f;
    public UIProgressBar timerProgressBar;
    private float timerStart;
    private bool displayProgressBar;

    public GatedAccessType CurrentGateType { get; private set; }

    /// <summary>
    /// Cleared after it is invoked, so a later ChallengeOver with no new ShowParentalGate calls
    /// nothing.
    /// </summary>
    private Action<bool> completionCallback;

    public GameObject dialogHolderGO;

    private GateTarget currentTarget;
    private GateTarget desiredTarget;

    /// <summary>
    /// Set false for debugging purposes
    /// </summary>
    public bool enableParentalGate = true;

    void Start()
    {
        transform.localPosition = Vector3.zero;
        // Includes inactive children, because PresentNewChallenge hides targets that are not in
        // play.
        targets = GetComponentsInChildren<GateTarget>(true);

        // Three possible target positions
        float pY = -40f;
        positions = new Vector3[]
        {
            new Vector3(-120f, pY, 0f), 
            new Vector3(0f, pY, 0f), 
            new Vector3(120f, pY, 0f)
        };

        // Dismiss the panel if tapped on the fullscreen object.
        UIEventListener.Get(fullscreenCollider).onPress += delegate(GameObject go, bool state)
        {
            if (state)
            {
                ChallengeOver(false);
            }
        };

        foreach (GateTarget gt in targets)
        {
            gt.OnGateTargetSelected += OnGateTargetSelected;
        }
    }

    void OnGateTargetSelected(GateTarget gt, bool selected)
    {
        // Pressing another target replaces currentTarget, which restarts timing from that target's
        // EnterTime.
        if (selected)
        {
            currentTarget = gt;
        }
        else
        {
            // Only releasing the target being held counts; GateTarget.ChallengeOver deselects
            // without raising the event, and a release after currentTarget has been cleared is
            // ignored.
            if (currentTarget == gt)
            {
                ChallengeOver(false);
                currentTarget = null;
            }
        }
    }

    private void Update()
    {
        if (currentTarget == null)
        {
            timerProgressBar.value = 0;
            NGUITools.SetActive(timerProgressBar.gameObject, false);
        }
        else
        {
            float elap = RealTime.time - currentTarget.EnterTime;
            if (elap >= HoldDuration)
            {
                // Runs before ChallengeOver has cleared currentTarget, so the chosen target is
                // still known here.
                ChallengeOver(currentTarget == desiredTarget);
            }

            NGUITools.SetActive(timerProgressBar.gameObject, displayProgressBar);

            // Elapsed time over the hold period, clamped; 1.0 s held gives 0.5.
            float p = Mathf.Clamp01(elap/HoldDuration);
            timerProgressBar.value = p;
        }
    }

    void ChallengeOver(bool success)
    {
        foreach (GateTarget t in targets)
        {
            // Only the held target can turn green; every target has its collider disabled until
            // the next reset.
            t.ChallengeOver(success && t == currentTarget);
        }

        currentTarget = null;

        if (AnalyticsManager.Instance != null)
        {
            AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_GENERIC, AnalyticsManager.GA_EV_PARENTALGATE, success.ToString());
        }

        Logger.Log(this, "Success:" + success);
        StartCoroutine(DelayedClose(success));
    }

    private IEnumerator DelayedClose(bool success)
    {
        // Waits about 0.1 s of real time so the result colours show before the panel hides.
        float t = RealTime.time;
        while (RealTime.time - t < 0.1f)
        {
            yield return new WaitForEndOfFrame();
        }
        SetPanelVisible(false);
        if (completionCallback != null)
        {
            completionCallback(success);
            completionCallback = null;
        }
    }

    private void PresentNewChallenge()
    {
        //Shuffle the order of possible positions
        int[] ppositions = new int[] { 0, 1, 2 };
        // Walks from the last slot down, swapping each slot with one chosen from the slots before
        // it, since the integer Range excludes i.
        for (int i = (ppositions.Length - 1); i > 0; --i)
        {
            int j = UnityEngine.Random.Range(0, i);
            int tmp = ppositions[j];
            ppositions[j] = ppositions[i];
            ppositions[i] = tmp;
        }

        //Make a copy of the target list that we can remove from
        List<GateTarget> availableTargets = new List<GateTarget>(targets);

        //Choose a subset of 3 targets to present
        while (availableTargets.Count > 3)
        {
            availableTargets.RemoveAt(UnityEngine.Random.Range(0, availableTargets.Count));
        }

        //Choose the target that needs to be visited
        desiredTarget = availableTargets[UnityEngine.Random.Range(0, availableTargets.Count)];
        currentTarget = null;

        SetChallengeText();

        //Update the target states, displays, etc.
        int nextPos = 0;
        // Every target is reset, but only the chosen ones are activated and each is given the next
        // shuffled position.
        for (int i = 0; i < targets.Length; ++i)
        {
            targets[i].TargetReset();
            bool targetVisible = availableTargets.Contains(targets[i]);
            NGUITools.SetActive(targets[i].gameObject, targetVisible);
            if (targetVisible)
            {
                targets[i].transform.localPosition = positions[ppositions[nextPos++]];
            }
        }
    }

    public void SetPanelVisible(bool s)
    {
        NGUITools.SetActive(panelContentsGO, s);
    }

    public void ShowParentalGate(GatedAccessType gateType, Action<bool> callback)
    {
        CurrentGateType = gateType;

        // Pass through if parental gate is disabled in Inspector.
        if (!enableParentalGate)
        {
            callback(true);
            return;
        }

        completionCallback = callback;
        SetPanelVisible(true);
        PresentNewChallenge();

        // Set label based on which target type was chosen
        BroadcastMessage("OnLocalize");
    }

    private void SetChallengeText()
    {
        if (desiredTarget == null)
        {
            challengeMessageLabel.text = string.Empty;
        }
        else
        {
            // The localization key is "ParentalGate.Challenge" followed by the target's
            // targetName.
            if (UIController.Instance != null)
                UIController.Instance.SetLabelLocalizationKey(challengeMessageLabel, "ParentalGate.Challenge" + desiredTarget.targetName, true);
            else
            {
                UILocalize loc = challengeMessageLabel.GetComponent<UILocalize>();
                loc.key = "ParentalGate.Challenge" + desiredTarget.targetName;
                loc.gameObject.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private void OnLocalize()
    {
        SetChallengeText();
    }

    public void OnDeviceOrientationChange(float angle)
    {
        Quaternion rot = Quaternion.Euler(0, 0, angle);

        // With no target held, the dialog snaps to the new rotation; while one is held, it tweens.
        if (currentTarget == null)
        {
            dialogHolderGO.transform.localRotation = rot;
        }
        else
        {
            TweenRotationNearest.Begin(dialogHolderGO, UIController.RotateDurationPanels, rot);
        }
    }
}
