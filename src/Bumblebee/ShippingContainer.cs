/*
 * Resets itself to its starting pose each round and reacts when the road bumblebee hits it. Start
 * stores its local position and rotation, and RoadMinigame.ResetGame calls RestartGame, which
 * moves the rigidbody back there and stops it.
 */
using UnityEngine;

namespace Bumblebee {
    public class ShippingContainer : MonoBehaviour {

        RoadBumblebee bee;

        AudioSource audioSource;
        public GameObject hitEffectPrefab;

        Vector3 startPos;
        Quaternion startRot;

        void Start() {
            //get initial position/rotation
            startPos = transform.localPosition;
            startRot = transform.localRotation;
            audioSource = GetComponent<AudioSource>();
            bee = GameObject.FindObjectOfType<RoadBumblebee>();
        }

        public void RestartGame() {
            Rigidbody myRB = GetComponent<Rigidbody>();
            myRB.MovePosition(startPos);
            myRB.MoveRotation(startRot);
            myRB.velocity = Vector3.zero;
        }

        private void OnCollisionEnter(Collision collision) {
            if (collision.contacts[0].otherCollider.gameObject == bee.gameObject) {
                // A pitch between 0.9 and 1.1 keeps repeated hits from sounding identical.
                audioSource.pitch = Random.Range(0.9f, 1.1f);
                audioSource.Play();
                if (hitEffectPrefab == true) {
                    Instantiate(hitEffectPrefab, collision.contacts[0].point, Quaternion.identity);
                }
            }
        }
    }
}
