/*
 * Wires two UI buttons to the bus scene found at startup: the horn button plays the horn and the
 * lights button toggles the headlights.
 */
using UnityEngine;

public class BusSceneUI : MonoBehaviour
{
	BusScene scene;

	public GameObject hornButtonGO;
	public GameObject lightsButtonGO;

	// Use this for initialization
	void Start ()
	{
		scene = GameObject.FindObjectOfType<BusScene> ();

		UIEventListener.Get( hornButtonGO ).onClick += OnHornButtonClick;
		UIEventListener.Get( lightsButtonGO ).onClick += OnLightsButtonClick;
	}

	void OnHornButtonClick( GameObject sender )
	{
		Debug.Log("Horn button click");
		scene.PlayHorn ();
	}

	void OnLightsButtonClick( GameObject sender )
	{
		Debug.Log( "Lights button click" );

		bool lightsOn = scene.UserToggleHeadLights();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// Rotates both buttons about the z axis to the given angle over a quarter second, taking the
	/// nearest way round.
	/// </summary>
	void OnDeviceOrientationChange( float buttonAngle )
	{
		TweenRotationNearest.Begin( hornButtonGO, 0.25f, Quaternion.AngleAxis( buttonAngle, new Vector3( 0f, 0f, 1f ) ) );
		TweenRotationNearest.Begin( lightsButtonGO, 0.25f, Quaternion.AngleAxis( buttonAngle, new Vector3( 0f, 0f, 1f ) ) );
	}

}
