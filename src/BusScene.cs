/*
 * Drives the bus scene by scrolling the road texture through a looping offset on the road material
 * each frame. It also switches between day and night looks by toggling the headlight beams,
 * headlight material, light rigs and bus shadow together. Headlights start off, and the
 * user-facing calls add a click sound and report the new state.
 */
using UnityEngine;

public class BusScene : MonoBehaviour
{
	public bool headLightsOn { get; private set; }

	public GameObject headLightBeamsGO;
	public GameObject headLightsGO;
	public Material headLightsOnMaterial;
	public Material headLightsOffMaterial;
	public AudioClip headLightSwitchSound;
	public GameObject dayLightsGO;
	public GameObject nightLightsGO;
	public GameObject busShadowGO;
	public Material roadMaterial;

	float distance;

	public AudioSource hornAudio;

	// Use this for initialization
	void Start ()
	{
		SetHeadLightsOn(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		distance += Time.deltaTime * 1f;

		// Wraps the offset into 0 to 10 so it never grows without bound; at 1 unit per second it
		// loops every ten seconds.
		if ( distance > 10.0f )
		{
			distance -= 10.0f;
		}

		roadMaterial.SetFloat("_ForegroundOffset", distance);
	}

	void SetHeadLightsOn( bool e )
	{
		headLightsOn = e;
		headLightBeamsGO.SetActive ( headLightsOn );
		headLightsGO.GetComponent<Renderer>().material = headLightsOn ? headLightsOnMaterial : headLightsOffMaterial;
		dayLightsGO.SetActive(!headLightsOn);
		nightLightsGO.SetActive( headLightsOn );
		busShadowGO.SetActive(!headLightsOn);
	}

	public void UserSetHeadLightsOn( bool e )
	{
		SetHeadLightsOn( e );
		NGUITools.PlaySound( headLightSwitchSound );
	}

	public bool UserToggleHeadLights()
	{
		UserSetHeadLightsOn( !headLightsOn );

		return headLightsOn;
	}

	public void PlayHorn(){
		hornAudio.Play ();
	}
}
