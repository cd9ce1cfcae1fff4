/*
 * Builds a fence track from a loaded level and tracks how far along it the player has run.
 * LoadFenceLevel creates one child per level part under fencePartHolderGO, chaining start and end
 * points so each part advances one unit in z and a turn also shifts one unit in x, then scatters
 * flowers beside it. FencePosition is a track parameter where each whole unit is one part.
 * ProgressFence advances it each frame from gameScene.murphy.Speed, and the lookup methods turn it
 * into a part or a world point. Start must run before ProgressFence, which reads the scene found
 * there.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The murph fence.
/// </summary>
public class MurphyFence : MonoBehaviour
{
    /// <summary>
    /// Part lookup and flower spacing both rely on this being 1, because GetFencePartIndex floors
    /// the track parameter directly without dividing by it.
    /// </summary>
    public static readonly float FencePartLength = 1f;
    public static readonly float FenceHeight = 4.25f;

    MurphyFenceGameScene gameScene;

    public GameObject fencePartNormalPrefab;
    public GameObject fencePartTurnPrefab;
    public GameObject fencePartGapPrefab;
    public GameObject tokenPrefab;
    public GameObject crowPrefab;
    public GameObject cupPrefab;
    public GameObject flowerPrefab;
    /// <summary>
    /// Holds parts in track order, so list index i covers track parameter values from i up to i+1.
    /// </summary>
    List<MurphyFencePart> fenceParts;
    public MurphyFenceCup Cup { get; private set; }
    public float FencePosition { get; private set; }
    public GameObject fencePartHolderGO;

    private MurphyFenceLevel currentLevel;

    private int hiddenLayer;

    // Use this for initialization
    void Start()
    {
        gameScene = FindObjectOfType<MurphyFenceGameScene>();
        hiddenLayer = LayerMask.NameToLayer("Hidden");
    }

    /// <summary>
    /// Loads the fence level.
    /// </summary>
    /// <returns><c>true</c>, if fence level was loaded, <c>false</c> on failure.</returns>
    /// <param name="level">Level.</param>
    public bool LoadFenceLevel(MurphyFenceLevel level)
    {
        Logger.Log(this, "Loading fence level");

        // remove fence parts
        Utility.DestroyAllChildren(fencePartHolderGO.transform);

        // The list is reset before level data is read, so after a failed load it is empty and
        // there is no part to index.
        fenceParts = new List<MurphyFencePart>();

        FencePosition = 0;

        currentLevel = level;
        
        // load level data
        if (currentLevel.LoadLevelData() == false)
        {
            Logger.LogError(this, "Could not load level data");
            return false;
        }

        // add fence parts
        Vector3 placePosition = Vector3.zero;

        // placePosition accumulates each part's base in holder-local space: every part adds one
        // unit of z, and a turn also adds localXDir in x. For Normal then LeftTurn, the first part
        // runs from (0, 4.25, 0) to (0, 4.25, 1) and the turn from (0, 4.25, 1) to (-1, 4.25, 2),
        // leaving placePosition at (-1, 0, 2).
        foreach (MurphyFenceLevel.FencePartInfo partInfo in currentLevel.Parts)
        {
            GameObject fencePartGO = null;
            float localXDir = 0;
            float localYRot = 0;

            float tokenRotation = 0;
            float tokenXshift = 0;

            // Both turns share one prefab, and a right turn is that model rotated 90 degrees about
            // y. tokenRotation is only applied to birds, and the Cup case keeps the zero defaults.
            switch (partInfo.partType)
            {
                case MurphyFenceLevel.FencePartType.Normal:
                    fencePartGO = Instantiate(fencePartNormalPrefab);
                    tokenRotation = 0;
                    tokenXshift = 0;
                    break;
                case MurphyFenceLevel.FencePartType.LeftTurn:
                    fencePartGO = Instantiate(fencePartTurnPrefab);
                    localXDir = -1;
                    tokenRotation = 90 + 45;
                    tokenXshift = -0.5f;
                    break;
                case MurphyFenceLevel.FencePartType.RightTurn:
                    fencePartGO = Instantiate(fencePartTurnPrefab);
                    localXDir = 1;
                    localYRot = 90;
                    tokenRotation = -45f;
                    tokenXshift = -0.5f;
                    break;
                case MurphyFenceLevel.FencePartType.Gap:
                    fencePartGO = Instantiate(fencePartGapPrefab);
                    tokenRotation = 0;
                    tokenXshift = 0;
                    break;
                case MurphyFenceLevel.FencePartType.Cup:
                    fencePartGO = Instantiate(cupPrefab);
                    Cup = fencePartGO.GetComponent<MurphyFenceCup>();
                    break;
            }

            // Reached only for a part type no case handles; an empty object is created so every
            // level part still gets a MurphyFencePart and list index stays in step with track
            // parameter.
            if (fencePartGO == null)
            {
                fencePartGO = new GameObject();
            }

            MurphyFencePart part = fencePartGO.AddComponent<MurphyFencePart>();
            part.fencePartInfo = partInfo;
            part.startPoint = placePosition + new Vector3(0, FenceHeight, 0);
            part.endPoint = placePosition + new Vector3(localXDir, FenceHeight, FencePartLength);
            fencePartGO.transform.parent = fencePartHolderGO.transform;
            fencePartGO.transform.localScale = Vector3.one;
            fencePartGO.transform.localPosition = placePosition;
            fencePartGO.transform.localRotation = Quaternion.Euler(0, localYRot, 0);

            // add token if it exists
            if ((partInfo.token == MurphyFenceLevel.FenceTokenType.ChiliLow) || (partInfo.token == MurphyFenceLevel.FenceTokenType.ChiliHi))
            {
                GameObject newToken = Instantiate(tokenPrefab);
                newToken.transform.parent = fencePartGO.transform;

                float tokenHeight = (partInfo.token == MurphyFenceLevel.FenceTokenType.ChiliLow) ? 0.5f : 2f;

                newToken.transform.localPosition = new Vector3(tokenXshift, FenceHeight + tokenHeight, FencePartLength / 2f);
                newToken.transform.localScale = Vector3.one;
                newToken.transform.localRotation = Quaternion.identity;
            }

            // add bird if it exists
            if (partInfo.hasBird)
            {
                GameObject newBird = Instantiate(crowPrefab);
                newBird.transform.parent = fencePartGO.transform;
                float birdHeight = 0;

                newBird.transform.localPosition = new Vector3(tokenXshift, FenceHeight + birdHeight, FencePartLength / 2f);
                newBird.transform.localScale = Vector3.one;
                newBird.transform.localRotation = Quaternion.Euler(0, tokenRotation, 0);
            }

            fencePartGO.name = partInfo.partType.ToString() + " " + ((partInfo.hasBird == true) ? "[b]" : string.Empty) + "[" + partInfo.token + "]";

            fenceParts.Add(part);

            placePosition += new Vector3(localXDir, 0, FencePartLength);
        }

        // add random flowers
        float fenceLength = fenceParts.Count * FencePartLength;
        // Flowers start half a unit in and are spaced a random 2 to 8 track units apart until the
        // parameter passes the fence length of one unit per part.
        float nextFlowerPosition = 0.5f;
        float topSize = 3f;
        while (nextFlowerPosition < fenceLength)
        {
            // The world point on the fence line is brought back into holder-local space so the
            // flower's x can follow how far turns have shifted the track.
            Vector3 flowerFencePosition = fencePartHolderGO.transform.InverseTransformPoint(GetFenceLinePosition(nextFlowerPosition));

            // randomize side
            float sideShift = flowerFencePosition.x * Random.Range(2.0f, 4.0f) + Random.Range(0.5f, 1.0f);

            // At x = 0 a flower lands 0.5 to 1 unit toward positive x; elsewhere the track's x
            // offset is multiplied outward, so x = -2 with factors 3 and 0.7 gives -5.3.
            Vector3 flowerTopPosition = new Vector3(sideShift, topSize, flowerFencePosition.z);

            GameObject newFlower = Instantiate(flowerPrefab);
            newFlower.transform.parent = fencePartHolderGO.transform;
            newFlower.transform.localPosition = flowerTopPosition;
            newFlower.transform.localScale = Vector3.one;
            newFlower.transform.localRotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up);

            // set for next flower
            nextFlowerPosition += Random.Range(2f, 8f);
        }

        return true;
    }

    /// <summary>
    /// Gets the index of the fence part by Z position.
    /// </summary>
    /// <returns>The fence part index.</returns>
    /// <param name="zPosition">Z position.</param>
    public int GetFencePartIndex(float zPosition)
    {
        // Flooring maps track parameter to part index because FencePartLength is 1. The clamp
        // keeps out-of-range values on the first or last part: -0.3 gives 0, and 7.9 with five
        // parts gives 4. After a successful load the list ends with the cup part, so the range is
        // not empty.
        int index = Mathf.FloorToInt(zPosition);
        return Mathf.Clamp(index, 0, fenceParts.Count - 1);
    }

    /// <summary>
    /// Gets the fence part by Z position.
    /// </summary>
    /// <returns>The fence part at the Z position passed in.</returns>
    /// <param name="zPosition">Z position.</param>
    public MurphyFencePart GetFencePart(float zPosition)
    {
        int index = GetFencePartIndex(zPosition);
        return fenceParts[index];
    }

    /// <summary>
    /// Gets the current fence part.
    /// </summary>
    /// <returns>The current fence part.</returns>
    public MurphyFencePart GetCurrentFencePart()
    {
        return GetFencePart(FencePosition);
    }

    /// <summary>
    /// Gets the fence line position.
    /// </summary>
    /// <returns>The fence line position.</returns>
    /// <param name="pos">Position.</param>
    public Vector3 GetFenceLinePosition(float pos)
    {
        MurphyFencePart part = GetFencePart(pos);

        // The fractional part of pos interpolates within the part, so pos 2.25 lies a quarter of
        // the way from part 2's start to its end. Past the last part the clamped part is still
        // interpolated by the fraction: pos 6.5 with five parts gives the midpoint of part 4, not
        // its end.
        float partParam = pos - Mathf.Floor(pos);

        Vector3 partStart = part.transform.parent.TransformPoint(part.startPoint);
        Vector3 partEnd = part.transform.parent.TransformPoint(part.endPoint);

        return Vector3.Lerp(partStart, partEnd, partParam);
    }

    /// <summary>
    /// Gets the point that the player should look at depending on their current position.
    /// </summary>
    /// <returns>The look point.</returns>
    /// <param name="pos">Position.</param>
    public Vector3 GetLookPoint(float pos)
    {
        MurphyFencePart part = GetFencePart(pos);
        return part.transform.parent.TransformPoint(part.endPoint);
    }

    /// <summary>
    /// Return if a turn is coming up. This will determine visibility of the arrows.
    /// </summary>
    /// <returns><c>true</c> if a turn is incoming, <c>false</c> otherwise.</returns>
    public bool TurnComing()
    {
        int index = GetFencePartIndex(FencePosition);
        if (index + 1 >= fenceParts.Count)
        {
            return false;
        }

        MurphyFencePart fencePart = fenceParts[index];
        MurphyFencePart nextFencePart = fenceParts[index + 1];

        // A turn is reported only at a change of part type where either side is a turn. Normal
        // then LeftTurn gives true, LeftTurn then RightTurn gives true, and two LeftTurns in a row
        // give false.
        if (fencePart.fencePartInfo.partType != nextFencePart.fencePartInfo.partType)
        {
            if (fencePart.fencePartInfo.IsTurn || nextFencePart.fencePartInfo.IsTurn)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Progress along the fence.
    /// </summary>
    public void ProgressFence()
    {
        float fenceLength = fenceParts.Count * MurphyFence.FencePartLength;

        // progress along the fence
        MurphyFencePart priorPart = GetFencePart(FencePosition);

        // A turn part spans one unit in x as well as z, so its world length is about 1.414, the
        // square root of 2. Dividing the speed by it keeps ground speed roughly the same as on
        // straight parts.
        if (priorPart.fencePartInfo.IsTurn)
        {
            // travel further when turning
            FencePosition += Time.deltaTime * gameScene.murphy.Speed / 1.414f;
        }
        else
        {
            FencePosition += Time.deltaTime * gameScene.murphy.Speed;
        }

        // get next part and compare
        MurphyFencePart nextPart = GetFencePart(FencePosition);
        // Applies the same rule as TurnComing to the parts before and after this frame's step, so
        // murphy.CheckTurned is called once, on the frame the boundary is crossed.
        if (nextPart != null && priorPart != nextPart && priorPart.fencePartInfo.partType != nextPart.fencePartInfo.partType)
        {
            if (priorPart.fencePartInfo.IsTurn || nextPart.fencePartInfo.IsTurn)
            {
                gameScene.murphy.CheckTurned();
            }
        }

        transform.localPosition = new Vector3(0, 0, -FencePosition);

        Vector3 worldPos = GetFenceLinePosition(FencePosition);
        Debug.DrawLine(worldPos, worldPos + Vector3.up * 2);
        Debug.DrawLine(priorPart.transform.parent.TransformPoint(priorPart.startPoint), priorPart.transform.parent.TransformPoint(priorPart.endPoint));
    }

    /// <summary>
    /// Moves to next fence part.
    /// </summary>
    public void MoveToNextFencePart()
    {
        int index = GetFencePartIndex(FencePosition);
        // Snaps progress to the start of the next part, so 3.7 becomes 4.0. On the last part the
        // value goes past the end, and lookups clamp it back to that part.
        FencePosition = index + 1;
    }
}
