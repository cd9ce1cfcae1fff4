/*
 * When the road bumblebee enters this trigger, it reports the finish to RoadMinigame, which counts
 * it only during Running.
 */
using UnityEngine;

namespace Bumblebee {
    public class RoadFinishArea : MonoBehaviour {
        RoadBumblebee bee;
        // Use this for initialization
        void Start() {
            bee = GameObject.FindObjectOfType<RoadBumblebee>();
        }

        void OnTriggerEnter(Collider other) {
            if (other.gameObject == bee.gameObject) {
                GameObject.FindObjectOfType<RoadMinigame>().ReachedFinish();
            }
        }
    }
}
