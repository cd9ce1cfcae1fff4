using UnityEngine;

/// <summary>
/// Counts the colours of a captured page inside each mask region, for page scenes that react to
/// how the child coloured a part (read back by the GetColourAnalysisResults action).
/// </summary>
public class ColourAnalyzer : MonoBehaviour
{
	public class ColourAnalysisResult
	{
		// Pixels of the region taken as each colour model, in the recogniser's order.
		public int[] pixelCounts;
		public int classifiedPixelCount;
		public int totalPixelCount;
	}

	/// <summary>
	/// Light, opaque texels of a mask mark its region; a mask is stretched over the page, so it
	/// may be smaller than the capture. With no masks (or a missing one) the whole page is the region.
	/// </summary>
	public Texture2D[] masks;
	public ColourRecogniser colourRecogniser = new ColourRecogniser();

	public ColourAnalysisResult[] ColourAnalysisResults { get; private set; }

	public void AnalyseColours(Texture2D tex)
	{
		Color32[] pixels = tex.GetPixels32();
		int width = tex.width;
		int height = tex.height;
		int regions = (masks != null && masks.Length > 0) ? masks.Length : 1;
		ColourAnalysisResult[] results = new ColourAnalysisResult[regions];

		for (int r = 0; r < regions; r++)
		{
			Texture2D maskTex = (masks != null && masks.Length > 0) ? masks[r] : null;
			Color32[] mask = maskTex != null ? maskTex.GetPixels32() : null;
			ColourAnalysisResult result = new ColourAnalysisResult();
			result.pixelCounts = new int[colourRecogniser.colourModels.Count];

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (mask != null)
					{
						Color32 m = mask[(y * maskTex.height / height) * maskTex.width + (x * maskTex.width / width)];
						if (m.a < 128 || m.r + m.g + m.b < 384)
						{
							continue;
						}
					}

					result.totalPixelCount++;
					int model = colourRecogniser.Classify(pixels[y * width + x]);
					if (model >= 0)
					{
						result.pixelCounts[model]++;
						result.classifiedPixelCount++;
					}
				}
			}

			results[r] = result;
			Logger.Log(this, "Mask " + r + ": " + result.classifiedPixelCount + " of " + result.totalPixelCount + " pixels classified");
		}

		ColourAnalysisResults = results;
	}
}
