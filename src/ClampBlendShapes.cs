using UnityEngine;

public class ClampBlendShapes : MonoBehaviour
{
    /// <summary>
    /// This is actually useufl because when using bosses with blend shapes
    /// and using anim clips from another boss then you can sometimes have 
    /// invalid values for the blend weights.
    /// </summary>
    public SkinnedMeshRenderer skinnedMeshRenderer;

    void Start()
    {
        if (!skinnedMeshRenderer)
            skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
    }

    /// <summary>
    /// LateUpdate runs after animation is applied, so the clamp overrides animated values. A weight
    /// of 120 becomes 100, and -5 becomes 0.
    /// </summary>
    void LateUpdate()
    {
        if (skinnedMeshRenderer != null)
        {
            // Reads the count from sharedMesh, which must be assigned or this throws each frame.
            int blendShapCount = skinnedMeshRenderer.sharedMesh.blendShapeCount;

            for (int blendShapIdx = 0; blendShapIdx < blendShapCount; ++blendShapIdx)
            {
                float blendShapeWeight = skinnedMeshRenderer.GetBlendShapeWeight(blendShapIdx);
                if (blendShapeWeight < 0.0f || blendShapeWeight > 100.0f)
                {
                    skinnedMeshRenderer.SetBlendShapeWeight(blendShapIdx, Mathf.Clamp(blendShapeWeight, 0.0f, 100.0f));
                }
            }
        }

    }
}
