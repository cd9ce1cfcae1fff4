using UnityEngine;

/// <summary>
/// Scene data for a single colouring page: the materials that take the captured colouring, the
/// finished colouring that can be shown instead, and whether the capture is colour-analysed.
/// </summary>
public class ColARPageInfo : PageInfo
{
	public Material[] materialsToTexture;

	public Texture2D correctTexture;
	public bool useCorrectTexture;

	/// <summary>
	/// When set, every texture put on the page goes through the ColourAnalyzer on this object.
	/// </summary>
	public bool UsesColourAnalysis;
}
