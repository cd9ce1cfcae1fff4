/*
 * Holds the scene references to the texture toggle button and the guide text.
 */
using UnityEngine;

public class GeoffreyFireworksUI : MonoBehaviour
{

	public GameObject ToggleTextureButtonGO;
	public GameObject GuideTextGO;
	
	void Start ()
	{
		
	}
	
	
	void Update ()
	{
		
	}
	
}
