/*
 * Serializable holder for a group of shadow meshes, empty by default.
 */
using UnityEngine;

namespace XFurStudioMobile {
    [System.Serializable]
    public class XFur_ShadowMeshData {
        public Mesh[] shadowMeshes = new Mesh[0];
    }
}
