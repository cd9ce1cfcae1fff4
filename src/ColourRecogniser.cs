using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The named colours a page looks for in a colouring, and which of them a pixel is.
/// </summary>
[System.Serializable]
public class ColourRecogniser
{
	[System.Serializable]
	public class ColourModel
	{
		public string name;
		public Color colour = Color.white;
		// The largest distance in RGB (channels 0 to 1) at which a pixel still counts as this colour.
		public float tolerance = 0.25f;
	}

	public List<ColourModel> colourModels = new List<ColourModel>();

	/// <summary>
	/// The index of the nearest colour model within its tolerance, or -1 when none is near enough.
	/// </summary>
	public int Classify(Color32 pixel)
	{
		Color c = pixel;
		int best = -1;
		float bestDistance = float.MaxValue;
		for (int i = 0; i < colourModels.Count; i++)
		{
			Color m = colourModels[i].colour;
			float distance = Mathf.Sqrt((c.r - m.r) * (c.r - m.r) + (c.g - m.g) * (c.g - m.g) + (c.b - m.b) * (c.b - m.b));
			if (distance <= colourModels[i].tolerance && distance < bestDistance)
			{
				best = i;
				bestDistance = distance;
			}
		}
		return best;
	}
}
