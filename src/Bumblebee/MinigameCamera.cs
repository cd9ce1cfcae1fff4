using UnityEngine;

namespace Bumblebee {
    //this component should be attached to the minigame's camera
    public class MinigameCamera : MonoBehaviour {

        Camera minigameCam;

        public Transform target;
        public bool targetGround = true;
        public bool targetMiddle = true;

        // Use this for initialization
        void Start() {
            minigameCam = GetComponent<Camera>();
        }

        // Update is called once per frame
        void LateUpdate() {

            //match the main camera's projection properties
            minigameCam.projectionMatrix = Camera.main.projectionMatrix;

            //position the camera behind the bumblebee
            //we want to keep the camera at a constant position, but move it with the bumblebee, so we need to translate their local positions into global coordinates
            
            //first, get the target's local position
            Vector3 targetLocalPosition = target.localPosition;
            //if we're targetting purely ground level, zero out the Y component
            if (targetGround) targetLocalPosition.y = 0f;
            //if we're targeting purely the middle of the lane, zero out the Z component
            if (targetMiddle) targetLocalPosition.z = 0f;
            //acquire the offset, relative to camera orientation
            Vector3 offsetGlobal = target.parent.TransformVector(targetLocalPosition);
            //position our camera relative to the main camera, match its rotation and retain parent's scale
            transform.position = Camera.main.transform.position + offsetGlobal;
            // Only position moves with the target; rotation always matches the main camera, so the
            // view direction never turns with the character.
            transform.rotation = Camera.main.transform.rotation;
            // Scale is reset every frame so the view is not distorted by scale picked up
            // elsewhere.
            transform.localScale = Vector3.one;
        }

    }
}
