using UnityEngine;


/// <summary>
/// The studio scene's stand-in for a tracked page: empty Start and Update replace the base loop, so
/// the page is only registered (ColARPage.Register), and its materials show one of the sample
/// ColouringTextures or the page's correct texture.
/// </summary>
public class ColARPageStudioManager : ColARPage
{
	public Texture2D[] ColouringTextures;

	int currentTexture = -1;

	#region MonoBehaviour
	void Start(){}

	void Update(){}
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
		SetMaterialTexture(ColouringTextures[currentTexture]);
		PostProcessTexture(ColouringTextures[currentTexture]);
	}
}
