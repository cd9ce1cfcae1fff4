using UnityEngine;


/// <summary>
/// The studio scene's stand-in for a tracked page: empty Start and Update replace the base loop, so
/// the page is only registered (ColARPage.Register), and its materials show one of the sample
/// ColouringTextures or the page's correct texture. The shown colouring is also the page's
/// extracted texture, as a capture leaves it.
/// </summary>
public class ColARPageStudioManager : ColARPage
{
	public Texture2D[] ColouringTextures;

	int currentTexture = -1;

	#region MonoBehaviour
	void Start(){}

	void Update(){}

	// Each time the studio shows the page it holds a colouring, as a capture leaves one before the page's scene starts.
	void OnEnable()
	{
		ShowTexture(Mathf.Max(currentTexture, 0));
	}
	#endregion


	#region Public Methods
	// Steps through the sample colourings, wrapping at either end.
	public void NextTexture()
	{
		ShowTexture(currentTexture + 1);
	}

	public void PreviousTexture()
	{
		ShowTexture(currentTexture - 1);
	}
	#endregion


	void ShowTexture(int index)
	{
		if (ColouringTextures == null || ColouringTextures.Length == 0)
		{
			return;
		}

		currentTexture = (index % ColouringTextures.Length + ColouringTextures.Length) % ColouringTextures.Length;

		if (GetPageInfo() != null)
		{
			GetPageInfo().useCorrectTexture = false;
		}
		// The page holds the shown colouring as a capture leaves it, for the page scripts that read it.
		ExtractedTexture = ColouringTextures[currentTexture];
		extractedTextureSize = ExtractedTexture.width;
		extractedPixels = ExtractedTexture.GetPixels32();
		SetMaterialTexture(ColouringTextures[currentTexture]);
		PostProcessTexture(ColouringTextures[currentTexture]);
	}
}
