using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Scatters particles on the page at points taken from the model's UVs, lifts them up, moves them
/// onto the model, then fades the real model in.
/// </summary>
public class DotDayPopupEffect : MonoBehaviour {

	private DotDayScene scene;

	private List<Mapping> mappings = new List<Mapping>();
	public GameObject initialDotGO;
	public GameObject initialShadowGO;
	private Mesh mesh;
	public Texture2D whiteTex;

	private ParticleSystem m_System;
	private ParticleSystem.Particle[] m_Particles;
	private int numParticlesAlive;
	private Color32 white = new Color32(255,255,255,255);

	public AnimationCurve popupCurve;

	private class Mapping {
		public Vector3 pagePos;
		public Vector3 pagePosW;
		public Vector3 modelPos;
		public Vector3 modelNorm;
		public Vector2 uv;
		public Color32 startColor;
		public float startSize;
		public Vector3 currentPosition;
		public Vector3 startPos;
		public Vector3 targetPos;
		public float distanceFromCameraMeasure;
	}

	/// <summary>
	/// Awake runs before Start, so the model and shadow are hidden before any effect is started.
	/// </summary>
	private void Awake () { // before Start so we can click a button in the inspector to start
		initialDotGO.SetActive(false);
		initialShadowGO.SetActive(false);
	}

	private bool AboutWhite (Color32 c) {
		float minimum = 225f;
		return c.r > minimum && c.g > minimum && c.b > minimum;
	}

	/// <summary>
	/// Half the cross product of two edges; any two edges from the same corner give the same area.
	/// </summary>
	private float TriangleArea(Vector3 a, Vector3 b, Vector3 c) {
		Vector3 bc = c - a;
		Vector3 bd = c - b;
	
		Vector3 crossProduct = Vector3.Cross(bc, bd);
	
		float fArea = crossProduct.magnitude * 0.5f;
		
		return fArea;
	}

	private void CreateMapping (Mesh m) {

		// Three indices per triangle, so this is the triangle count.
		int triArea = m.triangles.Length/3;
		int numParticlesPerTriangle = 4;
		float[] triangleAreas = new float[triArea];

		float maxArea = 0;

		// compute the maximum triangle area
		// this is how the texture pixel colours are stretched across the shape
		// e.g. 1 triangle in one part might have 4 dots where another might have 1
		// within each one they are from the same part of the texture
		for (int i = 0; i < triArea; i++) {
			int index = i * 3;

			triangleAreas[i] = TriangleArea(
				m.vertices[m.triangles[index+0]], 
				m.vertices[m.triangles[index+1]], 
				m.vertices[m.triangles[index+2]]);

			if (triangleAreas[i] > maxArea) {
				maxArea = triangleAreas[i];
			}
		} // end for i

		// loop through triangles, get the vertex positions and uvs for the corners
		// normalise the area
		// based on the area decide how many points to create.

		// create a point randomly in the triangle
		// barycentric

		for (int j = 0; j < triArea; j++) {

			int index = j * 3;

			Vector3 p0 = m.vertices[m.triangles[index+0]];
			Vector3 p1 = m.vertices[m.triangles[index+1]];
			Vector3 p2 = m.vertices[m.triangles[index+2]];

			Vector2 uv0 = m.uv[m.triangles[index+0]];
			Vector2 uv1 = m.uv[m.triangles[index+1]];
			Vector2 uv2 = m.uv[m.triangles[index+2]];

			Vector3 n0 = m.normals[m.triangles[index+0]];
			Vector3 n1 = m.normals[m.triangles[index+1]];
			Vector3 n2 = m.normals[m.triangles[index+2]];

			float area = triangleAreas[j];

			// normalise 
			// max = max area 
			// min = 0
			float alpha = area / maxArea;

			// Maps area to 1 to 4 dots; e.g. a triangle at half the largest area gets
			// RoundToInt(1.5)+1 = 3, at zero area 1.
			int numParts = Mathf.RoundToInt(alpha * (numParticlesPerTriangle - 1)) + 1;

			for (int k = 0; k < numParts; k++) {

				float u = Random.value;
				float v = Random.value;

				// Folding u and v back when their sum passes 1 keeps the point inside the triangle
				// with an even spread.
				if (u + v > 1) {
					u = 1.0f - u;
					v = 1.0f - v;
				}
			
				// compute the new normal
				// this gives us the direction
				Vector3 nn = n0 + u * (n1-n0) + v * (n2-n0);

				// compute the new position
				Vector3 p = p0 + u * (p1 - p0) + v * (p2 - p0);

				// Lifts the dot off the surface along the normal so it is not buried in the model.
				p += nn * 0.005f; // up normal slightly based on the model size

				// convert to world coords
				Vector3 wp = initialDotGO.transform.TransformPoint(p);

				// use uvs to calculate the new uv
				Vector3 nuv = uv0 + u * (uv1 - uv0) + v * (uv2 - uv0);
				// The UV places the dot at the matching spot on the tracked page, from its bottom
				// left corner along the right and up vectors.
				Vector3 pagePos = scene.DotDayPage.TargetBottomLeft
					+ nuv.x * scene.DotDayPage.TargetRight
					+ nuv.y * scene.DotDayPage.TargetUp;

				Mapping map = new Mapping();
				map.pagePos = pagePos;
				map.pagePosW = pagePos; // glue to page
				map.modelPos = wp; // we animate to here
				map.modelNorm = initialDotGO.transform.TransformVector(nn);
				map.uv = nuv;
				mappings.Add(map);

			} // end for k

		} // end for j

	} // end CreateMapping

	public void DoEffect () {
		scene = GetComponent<DotDayScene>();

		m_System = GetComponent< ParticleSystem >();
		mesh = initialDotGO.GetComponent< MeshFilter >().mesh;

		CreateMapping(mesh);

		List<IEnumerator> effectChain = new List<IEnumerator>();
		effectChain.Add(EffectSetup());
		effectChain.Add(PopUpEffect());
		StartCoroutine(Effect(effectChain));
	}

	private void ApplyParticles () {

		Vector3 cameraPos = Camera.main.transform.position;

		foreach(Mapping m in mappings) {
			m.distanceFromCameraMeasure = (cameraPos - m.currentPosition).sqrMagnitude;
		}

		// Farthest first, so nearer particles are written later and draw over farther ones.
		var sorted =
		    from m in mappings
		    orderby m.distanceFromCameraMeasure descending
		    select m;

		// Every mapping writes one slot, so the array must hold at least mappings.Count entries,
		// as set in EffectSetup.
		numParticlesAlive = m_System.GetParticles(m_Particles);

		int idx = 0;
		foreach (Mapping m in sorted) {
			m_Particles[idx].position = m.currentPosition;
			m_Particles[idx].startColor = m.startColor;
			m_Particles[idx].startSize = m.startSize;
			idx++;
		}

		m_System.SetParticles(m_Particles, numParticlesAlive);
	}

	private IEnumerator EffectSetup () {

		m_System.Clear();

		// One particle per mapping; all are emitted at once and then placed by hand.
		m_System.maxParticles = mappings.Count;
		m_System.Emit(new ParticleSystem.EmitParams(), m_System.maxParticles);

		m_Particles = new ParticleSystem.Particle[m_System.maxParticles];

		foreach (Mapping m in mappings) {
			m.currentPosition = m.pagePosW;

			Color32 c = Color.white;
			scene.DotDayPage.GetColorFromExtractedTexture(
				(int)(m.uv.x * scene.DotDayPage.ExtractedTexture.width), 
				(int)(m.uv.y * scene.DotDayPage.ExtractedTexture.height),
				ref c);
			// Page colours are used at partial alpha for the dots.
			c.a = 180;

			m.startColor = c;
			m.startSize = 0.25f;
		}
		ApplyParticles();

		yield break;
	}

	private IEnumerator PopUpEffect () {
		yield return new WaitForSeconds(0.25f);

		foreach (Mapping m in mappings) {
			m.startPos = m.pagePosW;
			// The first stage stops just under the surface, 0.025 back along the normal, before
			// settling onto it.
			m.targetPos = m.modelPos - m.modelNorm * 0.025f;
		}

		// 1. pop up
		float t = 0;
		while (t < 1.0f) {
			t += Time.deltaTime * 1.25f;

			float smoothT = popupCurve.Evaluate(t);
			foreach(Mapping m in mappings) {
				m.currentPosition = Vector3.Lerp(m.startPos, m.targetPos, smoothT);
			}
			ApplyParticles();

			yield return new WaitForEndOfFrame();
		}

		foreach (Mapping m in mappings) {
			m.startPos = m.targetPos;
			m.targetPos = m.modelPos;
		}

		// 2. move items into position
		t = 0;
		while (t < 1.0f) {
			t += Time.deltaTime * 1.25f;

			foreach(Mapping m in mappings) {
				m.currentPosition = Vector3.Lerp(m.startPos, m.targetPos, t);
			}
			ApplyParticles();

			yield return new WaitForEndOfFrame();
		}

		// 3. fade things in (hide particles / show model)
		t = 0;
		Material mat = initialDotGO.GetComponent< Renderer >().material;
		mat.color = new Color(1,1,1,0);
		Material shadowMat = initialShadowGO.GetComponent< Renderer >().material;
		shadowMat.color = new Color(1,1,1,0);

		initialDotGO.SetActive(true);
		initialShadowGO.SetActive(true);

		while (t < 1.0f) {
			// Clamped so the last frame sets alpha to exactly 1 and the shadow to 0.75.
			t = Mathf.Clamp01(t + Time.deltaTime * 1.25f);
			mat.color = new Color(1,1,1,t);
			shadowMat.color = new Color(1,1,1,t * 0.75f);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Runs the steps one after another, each waiting for the previous to finish.
	/// </summary>
	private IEnumerator Effect (List<IEnumerator> effectChain) {
		foreach (IEnumerator v in effectChain) {
			yield return StartCoroutine(v);
		}
	}
}
