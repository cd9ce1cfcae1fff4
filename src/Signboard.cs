/*
 * Alternates the main texture of every listed material between two textures each half second,
 * forever, giving a one-second cycle. It changes the material assets themselves, so every renderer
 * using those materials switches too.
 */
using UnityEngine;
using System.Collections;

public class Signboard : MonoBehaviour
{
	
	public Texture textureA;
	public Texture textureB;
	
	public Material[] signboardMaterials;
	
	void Start ()
	{
		StartCoroutine( SwitchTextures() );
	}
	
	void SetTexture( Texture t )
	{
		foreach( Material m in signboardMaterials )
			m.mainTexture = t;
	}
	
	IEnumerator SwitchTextures()
	{
		while( true )
		{
			SetTexture( textureA );
			yield return new WaitForSeconds( 0.5f );
			SetTexture( textureB );
			yield return new WaitForSeconds( 0.5f );
		}
	}
	
}
