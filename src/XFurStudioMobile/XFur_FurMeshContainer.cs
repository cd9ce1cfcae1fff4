/*
 * Serializable record pairing an original mesh with its fur meshes, shadow mesh groups, a version
 * string and the integer array furVertices.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace XFurStudioMobile {
    [System.Serializable]
    public class XFur_FurMeshContainer {
        public Mesh originalMesh;
        public string XFurVersion;
        /// <summary>
        /// This defaults to one empty slot, unlike the other arrays, which start empty.
        /// </summary>
        public Mesh[] furMeshes = new Mesh[1];
        public XFur_ShadowMeshData[] shadowMeshes = new XFur_ShadowMeshData[0];

        public int[] furVertices = new int[0];
    }
}
