using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The murphy fence level.
/// 
/// Format is:
/// LEVEL	1
/// TIME	60
/// SPEED	3
/// FENCE	-/\ - \-/\-/\-/\ /\-/\-/\-/\-/\-/\-
/// TOKENS	 c c   C              c   c   c    c
/// BIRDS    b b   b              b   b   b    b

/// c - chili
/// C - hi chili
/// b - bird
/// </summary>
public class MurphyFenceLevel : MonoBehaviour
{
    public TextAsset levelData;

    public int LevelNumber { get; private set; }
    public int InitialTimeAvailable { get; private set; }
    public float Speed { get; private set; }
    public List<FencePartInfo> Parts { get; private set; }

    public enum FencePartType
    {
        Normal,
        LeftTurn,
        RightTurn,
        Gap,
        Cup
    }

    public enum FenceTokenType
    {
        None,
        ChiliLow,
        ChiliHi
    }

    public class FencePartInfo
    {
        public FencePartType partType;
        public FenceTokenType token;
        public bool hasBird;

        public bool IsTurn {
            get
            {
                return (partType == FencePartType.LeftTurn) || (partType == FencePartType.RightTurn);
            }
        }
    }

    public bool LoadLevelData()
    {
        if (levelData == null)
        {
            Logger.LogError(this, "No level data");
            return false;
        }

        Parts = new List<FencePartInfo>();

        string dataString = levelData.text;
        // Splitting on both \r and \n leaves empty entries for CRLF line endings, which the loop
        // below skips.
        string[] lines = dataString.Split(new char[] { '\r', '\n' });

        char[] parts = null;
        char[] tokens = null;
        char[] birds = null;
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            if (string.IsNullOrEmpty(line) == true)
            {
                continue;
            }

            // ignore commented lines
            if (line.Trim().StartsWith("#") == true)
            {
                continue;
            }

            // read in level data
            string[] data = line.Split(new char[] { '\t' });

            // A line with a key but no tab gives data[1] out of range for the known keys.
            // int.Parse uses the current culture; float.Parse uses the invariant culture.
            if (data.Length == 0)
            {
                continue;
            }

            switch (data[0])
            {
                case "LEVEL":
                    LevelNumber = int.Parse(data[1]);
                break;

                case "TIME":
                    InitialTimeAvailable = int.Parse(data[1]);
                break;

                case "SPEED":
                    Speed = float.Parse(data[1], CultureInfo.InvariantCulture);
                break;

                case "FENCE":
                    parts = data[1].ToCharArray();
                break;

                case "TOKENS":
                    tokens = data[1].ToCharArray();
                break;

                case "BIRDS":
                    birds = data[1].ToCharArray();
                break;
            }
        }

        // initialize with data
        for (int pi = 0; pi < parts.Length; ++pi)
        {
            FencePartInfo newPart = new FencePartInfo();

            // set part
            switch (parts[pi])
            {
                case '-':
                    newPart.partType = FencePartType.Normal;
                    break;
                case '/':
                    newPart.partType = FencePartType.LeftTurn;
                    break;
                case '\\':
                    newPart.partType = FencePartType.RightTurn;
                    break;
                case ' ':
                    newPart.partType = FencePartType.Gap;
                    break;
                // An unknown character is logged and the part stays the default, Normal.
                default:
                    Logger.LogError(this, "Unknown fence part type: " + parts[pi]);
                    break;
            }

            // set token if needed
            if (tokens != null && pi < tokens.Length)
            {
                if (tokens[pi] == 'c')
                {
                    newPart.token = FenceTokenType.ChiliLow;
                }
                if (tokens[pi] == 'C')
                {
                    newPart.token = FenceTokenType.ChiliHi;
                }
            }


            // set bird if needed
            if (birds != null && pi < birds.Length)
            {
                newPart.hasBird = (birds[pi] == 'b');
            }

            // add fence part to level
            Parts.Add(newPart);
        }
        // A cup part is always appended after the last fence part, so the fence ends at the cup.
        FencePartInfo newCupPart = new FencePartInfo();
        newCupPart.partType = FencePartType.Cup;
        Parts.Add(newCupPart);

        return true;
    }
}
