/*
 * Serializable fur colour data holds two min/max colour ranges, an array of coating profile assets
 * that each wrap material properties, and a separate originalP property set.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace XFurStudioMobile {
    [System.Serializable]
    public class XFur_CoatingSettings {
        public Color furColorA_Min;
        public Color furColorA_Max;

        public Color furColorB_Min;
        public Color furColorB_Max;

        /// <summary>
        /// This starts as an empty array instead of null.
        /// </summary>
        public XFur_CoatingProfile[] coatingProfiles = new XFur_CoatingProfile[0];

        public XFur_MaterialProperties originalP = new XFur_MaterialProperties();
    }

    public class XFur_CoatingProfile : ScriptableObject {
        public XFur_MaterialProperties profile;
    }
}
