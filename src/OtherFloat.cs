using UnityEngine;

public class OtherFloat : CarnevaleEntity
{
	public string HitSound { get; private set; }
	public GameObject cowDragonGO, spottedHorseGO, owlGO;
	private GameObject floatQuadGO;
	private Vector3 quadScale;
	public int floatType;
	private Vector3 movementDir = new Vector3(0f, 0f, -1f);
	/// <summary>
	/// Starting at -99 makes the two-second ease-back check pass from the first frame.
	/// </summary>
	private float closeToFlagTime = -99f;
	private float sideToSideSpeed, sideToSideAmount;

	// Use this for initialization
	void Start ()
	{
		alive = true;

		// Integer Random.Range excludes the upper bound, so this gives 0, 1 or 2.
		floatType = Random.Range(0, 3);

		SphereCollider col = GetComponent<SphereCollider>();

		switch(floatType)
		{
			case 0: floatQuadGO = cowDragonGO;
				// The unused variants are destroyed so that only the chosen quad shows.
				Destroy(spottedHorseGO);
				Destroy(owlGO);
				col.radius = 0.5f;
				HitSound = "HitFloatCowDragon";
				break;

			case 1: floatQuadGO = spottedHorseGO;
				Destroy(cowDragonGO);
				Destroy(owlGO);
				col.radius = 0.25f;
				HitSound = "HitFloatSpottedHorse";
				break;

			case 2: floatQuadGO = owlGO;
				Destroy(cowDragonGO);
				Destroy(spottedHorseGO);
				col.radius = 0.25f;
				HitSound = "HitFloatOwl";
				break;
		}

		// These give each float its own side to side movement.

		sideToSideSpeed = Random.Range(0.5f, 1f);
		sideToSideAmount = Random.Range(0.02f, 0.1f);
		// The unflipped scale is kept so the flip in Update never compounds.
		quadScale = floatQuadGO.transform.localScale;
	}

	void CheckMovementDir()
	{
		// We need to look at the next thing in line.
		// If it's a flag, check how close it is.
		// If it's close, move to the side - if it's not, ease to side to side movement.

		bool foundClose = false;
		Vector3 diff = Vector3.zero;

		// We search through all my siblings, some of which will be flags if I'm a float.
		for(int i=0; i<transform.parent.childCount; i++)
		{
			GameObject sib = transform.parent.GetChild(i).gameObject;

			// I don't need to compare against myself.
			if(sib == gameObject)
				continue;

			Entity e = sib.GetComponent<Entity>();

			// If we found an entity without an entity script, it's the end of the list.
			if(e == null)
				return;

			if(e is FlagGate)
			{
				// If we found a flag gate, we check just how close we are.
				diff = (sib.transform.localPosition - transform.localPosition);
				float mag = diff.magnitude;

				if(mag < 1.5f)
					foundClose = true;
				else
					foundClose = false;
			}

			// We move a bit in the direction that we're closing in on.
			if(foundClose)
			{
				closeToFlagTime = Time.timeSinceLevelLoad;

				// The sideways step points away from the gate's x. For example, with
				// sideToSideSpeed 0.8 and the gate to the left, x becomes +0.08.
				float sign = -sideToSideSpeed * 0.1f;
				if(diff.x < 0f)
					sign = -sign;

				movementDir = new Vector3(sign, movementDir.y, movementDir.z);

				return;
			}
		}

		// It's been a while since we were close to a flag, let's ease back away.
		if(Time.timeSinceLevelLoad - closeToFlagTime > 2f)
		{
			movementDir = new Vector3(Mathf.Sin(Time.timeSinceLevelLoad * sideToSideSpeed) * sideToSideAmount, movementDir.y, movementDir.z);
		}

	}

	void Update()
	{
		if(alive)
		{
			CheckMovementDir();
			transform.Translate(movementDir * Time.deltaTime * game.vehicle.Speed * speed, Space.World);

			// Clamp on the rotating parent.
			float maxHoriz = game.vehicle.MaxHorizontalMovement * 0.8f;
			Vector3 pos = transform.position;
			pos.x = Mathf.Clamp(pos.x, -maxHoriz, maxHoriz);
			transform.position = pos;

			// Float quads need to flip to face the player.
			float sign = transform.position.x < 0f ? -1 : 1;
			floatQuadGO.transform.localScale = new Vector3(quadScale.x * sign, quadScale.y, quadScale.z);

			CheckOutOfRange();
		}
	}

}
