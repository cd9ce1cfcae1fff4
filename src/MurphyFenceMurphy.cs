using UnityEngine;

/// <summary>
/// Moves the character along the fence line each frame while playing, and turns gaps, crows, tokens
/// and the cup into falls, score and a win.
/// </summary>
public class MurphyFenceMurphy : MonoBehaviour {

	private MurphyFenceGameScene gameScene;

	public GameObject murphyCharacter;
	private Animator murphyAnim;

	public GameObject cupGO;

	public bool mustMakeTurns;

	private bool preparedToTurn;
	private bool falling;

	private const float NormalSpeed = 1.5f;

	private float targetSpeed = NormalSpeed;

	public float Speed { get; private set; }

	private float invulnerableTime;

	public GameObject pickupTokenEffectPrefab;
	public GameObject lifeLostEffectPrefab;
	public Transform effectSpawnPosition;

	private AudioSource audio;
	public AudioClip fallSound;
	public AudioClip jumpSound;
	public AudioClip turnSound;

	void Awake () {
		gameScene = FindObjectOfType<MurphyFenceGameScene>();

		audio = GetComponent<AudioSource>();

		murphyAnim = murphyCharacter.GetComponent<Animator>();
		// Starts idle; running is switched on from outside through DoRun.
		DoRun(false);

		ShowCup(false);
	}
	void Update () {
        if (gameScene.CurrentState == MurphyFenceGameScene.FenceGameState.Playing) {

            if (Input.GetKeyDown(KeyCode.L)) {
                DoJump();
            }

            if (Input.GetKeyDown(KeyCode.K)) {
                DoReset();
            }

            // Counts down without a floor, so it goes negative and crows only hurt while it is
            // below zero.
            invulnerableTime -= Time.deltaTime;

            if (falling == false) {
                // Eases toward targetSpeed at NormalSpeed per second, so reaching full speed from
                // a stop takes one second.
                Speed = Mathf.MoveTowards(Speed, targetSpeed, Time.deltaTime * NormalSpeed);

                Vector3 pos = gameScene.fence.GetFenceLinePosition(gameScene.fence.FencePosition);
                transform.position = pos;

                // Sampling 0.2 ahead along the fence gives the facing direction for LookRotation.
                Vector3 nextPos = gameScene.fence.GetFenceLinePosition(gameScene.fence.FencePosition + 0.2f);
                Vector3 direction = (nextPos - transform.position).normalized;

                transform.rotation = Quaternion.LookRotation(direction);

                if (gameScene.fence.GetCurrentFencePart().fencePartInfo.partType == MurphyFenceLevel.FencePartType.Gap) {
                    // A gap only costs a life if the character is not in or entering the jump
                    // state.
                    if (IsJumping() == false) {
                        DoFall();
                    }
                }
            }
		}
	}

	public void DoRun(bool run) {
		murphyAnim.SetBool("run", run);
	}

	public void DoJump() {	
		if (falling) {
			return;
		}

		// Blocks a second jump trigger while one is still queued or playing.
		if (IsJumping()) {
			return;
		}

		PlaySoundEffect(jumpSound);

		murphyAnim.SetTrigger("jump");
	}

	public bool IsJumping () {
		// Checks the next state and both transition names too, so the frames between the trigger
		// and the jump state count as jumping.
		return murphyAnim.GetNextAnimatorStateInfo(0).IsName("jump") || murphyAnim.GetCurrentAnimatorStateInfo(0).IsName("jump") ||  murphyAnim.GetAnimatorTransitionInfo(0).IsName("jump transition") ||  murphyAnim.GetAnimatorTransitionInfo(0).IsName("jump over transition");
	}

	private void DoFall () {
		// The life is taken before the game-over check, so the last life lost goes straight to the
		// lose animation with no fall coroutine.
		gameScene.LoseLife();

		if (gameScene.CheckGameOver()) {
			DoFail();
		} else {
			StartCoroutine(DoFallCo());
		}

	}

	public void DoFail() {
		murphyAnim.SetTrigger("lose");
	}

	public void DoTurn () {
		// A turn press only counts when a turn is coming; otherwise it is ignored.
		if (gameScene.fence.TurnComing()) {
			preparedToTurn = true;	
		}
	}

	public void CheckTurned () {
		if (mustMakeTurns == false) {
			return;
		}

		// With mustMakeTurns set, reaching a turn without a prior press is treated as a fall.
		if (preparedToTurn) {
			PlaySoundEffect(turnSound);	
			preparedToTurn = false;
		} else {
			DoFall();	
		}
	}

	private System.Collections.IEnumerator DoFallCo () {
		PlaySoundEffect(fallSound);

		murphyAnim.SetTrigger("trip");

		SpawnEffect(lifeLostEffectPrefab);

		targetSpeed = 0.0f;

		// Stops Update from pinning the character to the fence line while the fall animates.
		falling = true;

		Quaternion currentRot = transform.localRotation;
		Quaternion targetRot = currentRot * Quaternion.AngleAxis(90, Vector3.up);

		// Drops fast and drifts sideways above 3.0, then slowly until the local height reaches
		// 2.5; the loop ends only there.
		while (transform.localPosition.y > 2.5f) {

			Speed = Mathf.MoveTowards(Speed, targetSpeed, Time.deltaTime * 2.5f);

			if (transform.localPosition.y > 3.0f) {
				transform.localRotation = Quaternion.RotateTowards(transform.localRotation, targetRot, Time.deltaTime * 360.0f);
				transform.localPosition -= Vector3.up * 2.0f * Time.deltaTime;
				transform.localPosition += Vector3.right * 1.2f * Time.deltaTime;
			} else {
				transform.localRotation = Quaternion.RotateTowards(transform.localRotation, targetRot, Time.deltaTime * 60.0f);
				transform.localPosition -= Vector3.up * 0.5f * Time.deltaTime;
				transform.localPosition += Vector3.right * 0.3f * Time.deltaTime;
			}

			yield return new WaitForEndOfFrame();
		}

		yield return StartCoroutine(FlashMurphy(6));

		// Two seconds of crow immunity after respawn, set before DoReset starts the next fence
		// part.
		invulnerableTime = 2.0f;

		DoReset();

	}

	private void SetMurphyLayer (int layer) {
		Transform[] xforms = murphyCharacter.GetComponentsInChildren<Transform>(true);

		foreach (Transform xform in xforms) {
			xform.gameObject.layer = layer;
		}

	}

	private System.Collections.IEnumerator FlashMurphy (int numTimes) {

		int hiddenLayer = LayerMask.NameToLayer("Hidden");

		float flashDelay = 0.1f;

		for (int i = 0; i < numTimes; i++) {
			SetMurphyLayer(hiddenLayer);
			yield return new WaitForSeconds(flashDelay);

			SetMurphyLayer(0);
			yield return new WaitForSeconds(flashDelay);
		}
	}

	public void DoReset() {
		// Also cancels a running fall or flash, so a reset mid-fall leaves no half-finished
		// motion.
		StopAllCoroutines();

		SetMurphyLayer(0);

		murphyAnim.ResetTrigger("trip");
		murphyAnim.SetTrigger("backToRun");

		targetSpeed = NormalSpeed;

		falling = false;

		// The character resumes on the next fence part, past the gap it fell into.
		gameScene.fence.MoveToNextFencePart();
	}

	private void PlaySoundEffect (AudioClip clip) {
		audio.PlayOneShot(clip);
	}

	private void SpawnEffect (GameObject prefab) {
		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = effectSpawnPosition;
		go.transform.localPosition = Vector3.zero;
	}

	public void HitSomething (Collider other) {
		GameObject otherGO = other.gameObject;

		MurphyFenceCrow crow = otherGO.GetComponent< MurphyFenceCrow >();

		if (crow != null) {
			// Crows are ignored during the invulnerable window after a fall.
			if (invulnerableTime < 0.0f) {
				DoFall();
			}
		}

		MurphyFenceCup cup = otherGO.GetComponent< MurphyFenceCup >();

		if (cup != null) {
			gameScene.Win();
		}

		MurphyFenceToken token = otherGO.GetComponent< MurphyFenceToken >();

		if (token != null) {
			gameScene.CollectToken(token);
			SpawnEffect(pickupTokenEffectPrefab);
		}
	}

	public void ShowCup (bool s) {
		cupGO.SetActive(s);
	}
}
