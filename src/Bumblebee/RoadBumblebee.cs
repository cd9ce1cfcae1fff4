/*
 * Moves the road minigame's bumblebee according to RoadMinigame's state: it is held still during
 * instructions and countdown, pushed forward each frame while running, and has its forward speed
 * capped every frame. A short linecast each frame decides whether it is grounded, and Jump, called
 * from the UI on a tap, checks that flag. RoadMinigame calls ResetBee at the start of every round.
 */
using UnityEngine;

namespace Bumblebee {
    public class RoadBumblebee : MonoBehaviour {
        Animator animator;
        Rigidbody rb;

        public RoadMinigame game;

        public float jumpForce = 10f;
        public float forwardSpeed = 10f;
        
        public float maxSpeed = 0.5f;

        [Header("Sound effects")]
        public AudioClip jumpSound;

        bool canJump;


        // Use this for initialization
        void Awake() {
            rb = GetComponent<Rigidbody>();
            animator = GetComponent<Animator>();
        }

        public void ResetBee() {
            rb.MovePosition(transform.parent.position);
            rb.velocity = Vector3.zero;
        }

        // Update is called once per frame
        void Update() {

            //check game state
            switch (game.CurrentGameState) {
            case RoadMinigame.GameState.Countdown:
            case RoadMinigame.GameState.Instructions:
                // There is no GameOver case, so after a round ends the velocity is left to physics
                // and to the speed cap below.
                rb.velocity = Vector3.zero;
                break;
            case RoadMinigame.GameState.Running:
                //bumblebee keeps moving throughout the game.
                MoveForward(forwardSpeed);
                break;
            }

            Vector3 localVelocity = transform.InverseTransformDirection(rb.velocity);
            // Only the local forward component is capped, and it keeps its sign: with maxSpeed
            // 0.5, a local z of 0.7 becomes 0.5 and -0.7 becomes -0.5.
            if (Mathf.Abs(localVelocity.z) > maxSpeed) {
                localVelocity.z = maxSpeed * Mathf.Sign(localVelocity.z);
                rb.velocity = transform.TransformDirection(localVelocity);
            }

            animator.SetBool("running", Mathf.Abs(localVelocity.z) > 0.01f);
            animator.SetFloat("runspeed", localVelocity.z <= 0f ? -1 : 1);
            

            //do raycasting for jumping
            Vector3 offsetUp = transform.localPosition + transform.up * 0.025f; //add extra distance
            Vector3 offsetDown = transform.localPosition - transform.up * 0.05f; //add extra distance
            Vector3 rayUp = transform.parent.TransformPoint(offsetUp);
            Vector3 rayDown = transform.parent.TransformPoint(offsetDown);
            // Grounded when the short segment from just above to just below the bee hits anything
            // on the Minigame layer.
            canJump = Physics.Linecast(rayUp, rayDown, LayerMask.GetMask("Minigame"));

            //debug draw
            Debug.DrawLine(rayUp, rayDown, canJump ? Color.green : Color.red);
        }

        public void Jump() {

            if (game.CurrentGameState == RoadMinigame.GameState.Running) {
                if (canJump) {
                    animator.SetTrigger("jump");
                    rb.AddForce(Vector3.up * jumpForce);
                    GetComponent<AudioSource>().PlayOneShot(jumpSound);
                }
            }
        }

        void MoveForward(float amount) {
            // Acceleration scales with frame time: forwardSpeed 10 at 60 fps adds about 0.17 per
            // frame, so the 0.5 cap is reached within three frames.
            rb.velocity += this.transform.forward * amount * Time.deltaTime;
        }
    }
}
