/*
 * Shows the battleModeOnly objects and hides the normalModeOnly ones when battleMode is true, and
 * does the reverse when it is false. Update polls the flag and reapplies only when it differs from
 * the last applied value.
 */
using UnityEngine;

namespace Bumblebee {
    public class BumblebeeMode : MonoBehaviour {
        public GameObject[] battleModeOnly;
        public GameObject[] normalModeOnly;
        public bool battleMode;
        bool currentMode;

        void Start() {
            ApplyMode();
        }

        void Update() {
            if (currentMode != battleMode) ApplyMode();
        }

        private void ApplyMode() {
            currentMode = battleMode;
            for (int i = 0; i < battleModeOnly.Length; ++i) battleModeOnly[i].SetActive(battleMode);
            for (int i2 = 0; i2 < normalModeOnly.Length; ++i2) normalModeOnly[i2].SetActive(!battleMode);
        }
    }
}
