/*
 * Plays a hit sound when the first contact of a collision is with the scene's BeachBumblebee,
 * found once in Start, and spawns the hit effect at that contact point if a prefab is assigned.
 */
using UnityEngine;

namespace Bumblebee {
    public class BeachObstacle : MonoBehaviour {

        BeachBumblebee bee;
        public AudioClip hitClip;
        public GameObject hitEffectPrefab;

        void Start() {
            bee = GameObject.FindObjectOfType<BeachBumblebee>();
        }

        void OnCollisionEnter(Collision collision) {
            if (collision.contacts[0].otherCollider.gameObject == bee.gameObject) {
                NGUITools.PlaySound(hitClip);
                if (hitEffectPrefab == true) {
                    Instantiate(hitEffectPrefab, collision.contacts[0].point, Quaternion.identity);
                }
            }
        }
    }
}
