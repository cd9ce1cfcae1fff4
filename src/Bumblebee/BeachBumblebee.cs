/*
 * Drives the bumblebee in the beach minigame. While the game is Running it pushes the bee along
 * local x with a ramping speed. It also eases the bee between lanes at z -0.25 and 0.25, which
 * Swerve flips unless the bee is halted. Hitting a BeachObstacle zeroes the speed, blocks swerving
 * for two end-of-frame waits, then hides the obstacle. Engine pitch follows the fraction of
 * maxSpeed reached.
 */
using UnityEngine;
using System.Collections;

namespace Bumblebee {
	public class BeachBumblebee : MonoBehaviour {
		Animator animator;
		Rigidbody rb;

		//swerving logic
		public bool onLeft;
		/// <summary>
		/// True only while HitObstacle is running, so Swerve ignores input until the struck
		/// obstacle is hidden.
		/// </summary>
		bool halted = false;

		public BeachMinigame game;
		public float jumpForce = 10;

		public float forwardSpeed = 10;
		public float maxSpeed = 0.5f;

		AudioSource engineAudio;

		void Start() {
			rb = GetComponent<Rigidbody>();
			animator = GetComponent <Animator>();
			animator.SetBool("running", true);
			engineAudio = GetComponent<AudioSource>();
		}

		public void ResetBee() {
			// Moves the body to the parent's origin and stops it, putting Distance back to 0 for
			// the next round.
			rb.MovePosition(transform.parent.TransformPoint(new Vector3(0f, 0f, 0f)));
			rb.velocity = new Vector3(0f, 0f, 0f);
		}

		void Update () {
			// GameOver matches no case, so the bee stops being moved, but forwardSpeed keeps its
			// last value and still sets the pitch below.
			switch(game.CurrentGameState) {
			case BeachMinigame.GameState.Instructions:
			case BeachMinigame.GameState.Countdown:
				rb.velocity = Vector3.zero;
				forwardSpeed = 0f;
				break;

			case BeachMinigame.GameState.Running:
				MoveForward(forwardSpeed);

				//increase speed
				forwardSpeed += Time.deltaTime * 0.25f;
				// Speed grows 0.25 per second up to maxSpeed, for example from 0 to the default
				// 0.5 in 2 seconds.
				if(forwardSpeed > maxSpeed)
					forwardSpeed = maxSpeed;
				break;
			}

			// Pitch spans 0.9 at rest to 1.1 at maxSpeed, for example 1.0 at speed 0.25 of 0.5.
			engineAudio.pitch = 0.9f + 0.2f * Mathf.InverseLerp(0f, maxSpeed, forwardSpeed);
		}

		public void Swerve() {
			if(halted)
				return;

			onLeft = !onLeft;
		}

		void OnCollisionEnter(Collision collision) {
			Debug.Log(collision.collider.gameObject);
			// Only the first contact point is checked for an obstacle.
			var contact = collision.contacts[0];
			var obstacle = contact.otherCollider.gameObject.GetComponent<BeachObstacle>();
			if(obstacle != null) {
				StartCoroutine(HitObstacle(obstacle));
			}
		}

		IEnumerator HitObstacle(BeachObstacle obstacle) {
			Debug.Log("Hit obstacle: " + obstacle.name);
			forwardSpeed = 0f;

			halted = true;
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			NGUITools.SetActive(obstacle.gameObject, false);
			halted = false;
			yield break;
		}

		public void MoveForward(float amount) {
			Vector3 newPos = this.transform.localPosition;
			float swerveAmount = onLeft ? -0.25f : 0.25f;
			// Lateral rate is forwardSpeed times amount, and amount is forwardSpeed from Update.
			// At 0.5, z changes 0.25 per second, so crossing from -0.25 to 0.25 takes 2 seconds.
			float leftRightMovement = (onLeft ? -1f : 1f) * forwardSpeed;
			float swerveTranslation = Mathf.Abs(swerveAmount - newPos.z);

			Vector3 newDir = newPos;
			newDir.z = swerveAmount;
			// Look target sits on the target lane, 1.5 minus twice the lane distance ahead. The
			// distance runs 0 to 0.5, so the offset runs 1.5 to 0.5, and the bee turns harder when
			// farther from its lane.
			newDir.x += 1.5f - swerveTranslation * 2f;

			newPos.x += amount * Time.deltaTime;
			newPos.z = Mathf.Clamp(newPos.z + leftRightMovement * amount * Time.deltaTime, -0.25f, 0.25f);

			this.transform.localPosition = newPos;
			Quaternion rotFacing = Quaternion.LookRotation(newDir.normalized);
			this.transform.LookAt(transform.parent.TransformPoint(newDir));
		}
	}
}
