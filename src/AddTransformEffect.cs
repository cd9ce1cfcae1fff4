/*
 * For every skinned mesh renderer and every plain mesh renderer under this object, spawns a copy
 * of the effect prefab parented here with an identity local transform. It then points each
 * particle system in that copy at the renderer so particles emit from its surface. Start does all
 * the spawning and then caches every particle system under the object. PlayEffects replays that
 * cache.
 */
using UnityEngine;

public class AddTransformEffect : MonoBehaviour
{
	public GameObject transformEffectPrefab;

	private ParticleSystem[] particles;

	private void Start() {
		SkinnedMeshRenderer[] ren = GetComponentsInChildren<SkinnedMeshRenderer> ();
		int count = 0;
		foreach (SkinnedMeshRenderer r in ren) {
			GameObject o = (GameObject)Instantiate(transformEffectPrefab);
			o.transform.parent = transform;
			o.transform.localPosition = Vector3.zero;
			o.transform.localRotation = Quaternion.identity;
			o.transform.localScale = Vector3.one;
			
			ParticleSystem[] os = o.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem part in os) {
				// ShapeModule is a struct that views the particle system, so setting fields on
				// this local copy still changes the live system.
				ParticleSystem.ShapeModule partShape = part.shape;
				partShape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
				partShape.skinnedMeshRenderer = r;
			}
			count++;
		}

		MeshRenderer[] mren = GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer r in mren) {
			GameObject o = (GameObject)Instantiate(transformEffectPrefab);
			o.transform.parent = transform;
			o.transform.localPosition = Vector3.zero;
			o.transform.localRotation = Quaternion.identity;
			o.transform.localScale = Vector3.one;
			
			ParticleSystem[] os = o.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem part in os) {
				ParticleSystem.ShapeModule partShape = part.shape;
				partShape.shapeType = ParticleSystemShapeType.MeshRenderer;
				partShape.meshRenderer = r;
			}
			count++;
		}

		Debug.Log ("Added " + count + " transform effects");

		// Collected after both loops, so the cache holds the new instances plus any particle
		// systems that were already under this object.
		particles = GetComponentsInChildren<ParticleSystem>();
	}

	/// <summary>
	/// Depends on Start having run, since particles is only filled there.
	/// </summary>
	public void PlayEffects() {
		for(int i = 0; i < particles.Length; i++) {
			particles[i].Play();
		}
	}
}
