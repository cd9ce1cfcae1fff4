/*
 * Start copies UV channels 0 and 1 of the landscape mesh into lists and logs how many entries each
 * has. OnGUI draws four buttons, and a click calls the matching private method.
 */
using UnityEngine;
using System.Collections.Generic;

public class SysatroUVTest: MonoBehaviour {

	public Mesh murphyPortraitMesh;
	public Mesh murphyLandscapeMesh;

	public Texture2D murphyPortraitTexture;
	public Texture2D murphyLandscapeTexture;

	private List<Vector2> landscapeUV2s = new List<Vector2>();
	private List<Vector2> landscapeUVs = new List<Vector2>();


	void Start () {
		murphyLandscapeMesh.GetUVs(0, landscapeUVs);
		Debug.Log("The landscape mesh has " + landscapeUVs.Count + " 1 uvs");

		// Channel 1 is the mesh's second UV set, read into a separate list from channel 0.
		murphyLandscapeMesh.GetUVs(1, landscapeUV2s);
		Debug.Log("The landscape mesh has " + landscapeUV2s.Count + " 2 uvs");
	}

	void Update () {

	}

	private void UseLandscapeTexture () {
	}

	private void UsePortraitTexture () {
	}

	private void UseLandscapeUVs () {
	}

	private void UsePortraitUVs () {
	}

	/// <summary>
	/// OnGUI can run several times per frame, but GUILayout.Button returns true only for the event
	/// that completes the click.
	/// </summary>
	private void OnGUI () {
		if (GUILayout.Button("Use Landscape Texture")) {
			UseLandscapeTexture();
		}

		if (GUILayout.Button("Use Portrait Texture")) {
			UsePortraitTexture();
		}

		if (GUILayout.Button("Use Landscape UVs")) {
			UseLandscapeUVs();
		}

		if (GUILayout.Button("Use Portrait UVs")) {
			UsePortraitUVs();
		}
	}
}
