/*
 * Drives the float vehicle sideways toward a clamped target position, feeds its animator a turn
 * direction and reports power use equal to its speed. Each frame, Update first runs the inherited
 * delay, speed and power checks. It reads user input only outside tutorial mode while the float is
 * moving, then eases the lateral position and the glow. Touching any Entity disables its
 * colliders, records the collider and hands the entity to the game; a Lantern also boosts the
 * glow.
 */
using UnityEngine;

public class CarnevaleFloat : OGVehicle
{
    public GameObject floatObject;
    Animator floatAnimator;
    public GameObject failedFloatObject;
    public GameObject glow;
    float currentGlowStrength;
    float targetGlowStrength;
    Material glowMaterial;

    public AudioSource tutorialRowingAudio;
    public AudioSource gameRowingAudio;

    // Use this for initialization
    void Start()
    {
        // OnTriggerEnter needs this reference to report hits to the game.
        game = FindObjectOfType<CarnevaleGame>();
        TargetSpeed = DefaultSpeed;
        floatAnimator = floatObject.GetComponent<Animator>();
        // Because this is the shared material, the tint set in Update affects every renderer that
        // uses it.
        glowMaterial = glow.GetComponent<Renderer>().sharedMaterial;
    }

    public override float GetCurrentPowerConsumption()
    {
        // Zero while stopped; otherwise the consumption is the current speed.
        if (Stopped) return 0f;
        return Speed;
    }

    public void ShowFloat(bool s)
    {
        floatObject.SetActive(s);
    }

    public void ShowFailedFloat(bool s)
    {
        failedFloatObject.SetActive(s);
    }

    public void ShowFailedLoop1()
    {
        failedFloatObject.GetComponent<Animator>().SetBool("Show Loop 1", true);
    }

    public void ShowFailedLoop2()
    {
        // Clears the same flag that ShowFailedLoop1 sets.
        failedFloatObject.GetComponent<Animator>().SetBool("Show Loop 1", false);
    }

    public void BoostGlow()
    {
        // Update caps the target at 0.5, so two lanterns in quick succession reach full strength.
        targetGlowStrength += 0.25f;
    }

    public void EnableTutorialRowingSound(bool e)
    {
        if (e)
        {
            tutorialRowingAudio.Play();
        }
        else
        {
            tutorialRowingAudio.Stop();
        }
    }

    public void EnableGameRowingSound(bool e)
    {
        if (e)
        {
            gameRowingAudio.Play();
        }
        else
        {
            gameRowingAudio.Stop();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Delayed)
        {
            CheckDelay();
        }
        UpdateSpeed();
        CheckPowerLevel();
        if (!tutorialMode)
        {
            if (!Stopped)
            {

                HandleUserInput();
            }
        }

        targetPos = Mathf.Clamp(targetPos, -MaxHorizontalMovement, MaxHorizontalMovement);
        float delta = targetPos - currentPos;
        int direction = 0;
        // A 0.1 dead zone keeps the animator from turning when the float is nearly at its target.
        // A delta of 0.05 gives direction 0, and a delta of -0.3 gives -1.
        if (Mathf.Abs(delta) < 0.1f)
        {
            direction = 0;
        }
        else
        {
            direction = delta < 0 ? -1 : 1;
        }

        floatAnimator.SetInteger("MovementDirection", direction);

        // While delayed, lateral movement slows to 0.25 units per second instead of 2.
        float moveSpeed = Delayed ? 0.25f : 2f;
        currentPos = Mathf.MoveTowards(currentPos, targetPos, Time.deltaTime * moveSpeed);

        transform.localPosition = new Vector3(currentPos, 0, 0);

        // The target decays by 0.25 per second and stays within 0 to 0.5, while the displayed
        // strength follows it at up to 2 per second. One boost of 0.25 therefore fades in about a
        // second.
        targetGlowStrength -= Time.deltaTime * 0.25f;
        targetGlowStrength = Mathf.Clamp(targetGlowStrength, 0, 0.5f);
        currentGlowStrength = Mathf.MoveTowards(currentGlowStrength, targetGlowStrength, Time.deltaTime * 2f);
        glowMaterial.SetColor("_TintColor", new Color(1, 1, 1, currentGlowStrength));

    }

    void OnTriggerEnter(Collider other)
    {
        Entity e = other.gameObject.GetComponent<Entity>();
        if (e != null)
        {
            e.DisableColliders();
            // The hit collider is stored on the entity before the game handles the hit.
            e.lastHitCollider = other;
            game.HitEntity(e);

            if (e is Lantern)
            {
                BoostGlow();
            }
        }
    }
}
