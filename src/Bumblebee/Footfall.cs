/*
 * Finds the Road and RoadMinigame once in Start. After that, each trigger entry by the road's own
 * object replays this object's AudioSource, but only while the round is in the Running state.
 */
using UnityEngine;

namespace Bumblebee {
    //plays footstep sounds when bumblebee touches the ground
    public class Footfall : MonoBehaviour {

        Road road;
        AudioSource audioSource;
        RoadMinigame game;

        // Use this for initialization
        void Start() {
            audioSource = GetComponent<AudioSource>();
            road = GameObject.FindObjectOfType<Road>();
            game = GameObject.FindObjectOfType<RoadMinigame>();
        }

        private void OnTriggerEnter(Collider other) {
            if (game.CurrentGameState == RoadMinigame.GameState.Running) {
                if (other.gameObject == road.gameObject) {
                    audioSource.Play();
                }
            }
        }
    }
}
