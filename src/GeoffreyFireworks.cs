/*
 * Runs a fireworks show when the magician is touched. The touch event starts a coroutine that
 * plays the magician's magic, launches all three rockets 1.3 s later, and allows another launch 4
 * s after that. Every frame it also eases a shader weight on two materials toward 0 or 1, which a
 * UI button toggles; that button is looked up lazily because the UI may not exist yet.
 */
using UnityEngine;
using System.Collections;

public class GeoffreyFireworks : MonoBehaviour
{
	
	public GeoffreyMagician geoffrey;
	
	GeoffreyFireworksUI ui;
	
	public TRURocket rocketLeft;
	public TRURocket rocketCenter;
	public TRURocket rocketRight;

	/// <summary>
	/// Cleared when a sequence starts and set again only at the end of LaunchSequence, so any
	/// touches during the roughly 5.3 s run are ignored.
	/// </summary>
	bool readyToLaunch;
	
	public Material geoffreyMaterial;
	public Material treeMaterial;
	
	float officialTextureWeight;
	float targetOfficialTextureWeight;
	
	bool useOfficialTexture;

	void Start()
	{
		geoffrey.MagicianTouched += HandleMagicianTouched;
		readyToLaunch = true;
	}
	
	void HandleMagicianTouched()
	{
		Debug.Log( "Touched the magician!" + Time.timeSinceLevelLoad );
		if( !readyToLaunch )
			return;
		
		readyToLaunch = false;
		StartCoroutine( LaunchSequence() );
	}
	
	public void UseOfficialTexture( bool s )
	{
		useOfficialTexture = s;
		targetOfficialTextureWeight = useOfficialTexture ? 1 : 0;
	}
	
	public void ToggleOfficialTexture( GameObject sender )
	{
		UseOfficialTexture( !useOfficialTexture );
	}
	
	void Update()
	{
		// The weight moves at 5 units per second, so a full 0 to 1 blend takes 0.2 s.
		officialTextureWeight = Mathf.MoveTowards( officialTextureWeight, targetOfficialTextureWeight, 5 * Time.deltaTime );
		
		if( geoffreyMaterial != null )
			geoffreyMaterial.SetFloat( "_OfficialWeight", officialTextureWeight );
			
		if( treeMaterial != null )
			treeMaterial.SetFloat( "_OfficialWeight", officialTextureWeight );
		
		// The UI is searched for every frame until it is found. After that ui is non-null, so the
		// click handler is added at most once.
		if( ui == null )
		{
			ui = FindObjectOfType<GeoffreyFireworksUI>();
			
			if( ui != null && ui.ToggleTextureButtonGO != null )
			{
					UIEventListener.Get( ui.ToggleTextureButtonGO ).onClick += ToggleOfficialTexture;
			}
		}
		
	}
	
	IEnumerator LaunchSequence()
	{
		geoffrey.DoMagic();
		
		yield return new WaitForSeconds( 1.3f );
		
		rocketLeft.Launch();
		rocketCenter.Launch();
		rocketRight.Launch();
		
		yield return new WaitForSeconds( 4 );

		
		readyToLaunch = true;
	}
	
}
