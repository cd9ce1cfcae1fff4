using UnityEngine;

namespace Bumblebee {
    /// <summary>
    /// Runs in the editor too, so the shader values below also apply outside Play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class Road : MonoBehaviour {

        //bumblebee's variables are used to make the lane dip as Bumblebee approaches the camera
        public GameObject bumbleBee;
        public float maxDistance = 0.75f;

        public bool targetGround = true;
        public bool targetMiddle = true;

        // Update is called once per frame
        void Update() {

            if (bumbleBee != null) {

                //game needs to update the focus point
                Vector3 focusPoint = bumbleBee.transform.position;

                //if we're targeting purely ground level, zero out the Y component
                if (targetGround) focusPoint.y = 0f;
                //if we're targeting purely the middle of the lane, zero out the Z component
                if (targetMiddle) focusPoint.z = 0f;

                // A global shader value, so every material reading _FocusPoint follows this one
                // character.
                Shader.SetGlobalVector("_FocusPoint", focusPoint);

                //set the focus distance as well
                if (Application.isPlaying) {
                    // In Play mode the dip uses maxDistance; in the editor 100 is used, which is
                    // much larger than the 0.75 default.
                    Shader.SetGlobalFloat("_MaxDistance", maxDistance);
                } else {
                    Shader.SetGlobalFloat("_MaxDistance", 100f);
                }
            }
        }
    }
}
