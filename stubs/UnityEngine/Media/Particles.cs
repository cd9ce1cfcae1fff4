// Stand-in for Unity's ParticleSystem: keeps and ages particles, emits at the emission rate while playing, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemShapeType { Cone = 4, MeshRenderer = 13, SkinnedMeshRenderer = 14 }

	public class ParticleSystem : Component
	{
		readonly List<Particle> live = new List<Particle>();
		bool playing, emitting = true;
		float owed;
		public float duration = 5, startLifetime = 5, startSpeed = 5, startSize = 1;
		float time;
		public Color startColor = Color.white;
		public bool loop = true, playOnAwake = true;
		public int maxParticles = 1000;
		internal MinMaxCurve rate = new MinMaxCurve { constantMax = 10 };
		internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
		internal MeshRenderer shapeMeshRenderer;
		internal SkinnedMeshRenderer shapeSkinnedMeshRenderer;

		void OnEnable() { if (playOnAwake) Begin(); }

		public struct Particle
		{
			public Vector3 position, velocity;
			public Color32 startColor;
			public float startSize, remainingLifetime;
		}
		public struct EmitParams { }
		public struct MinMaxCurve { public float constantMax; }
		public struct EmissionModule
		{
			internal ParticleSystem ps;
			public bool enabled { get { return ps.emitting; } set { ps.emitting = value; } }
			public MinMaxCurve rate { get { return ps.rate; } set { ps.rate = value; } }
		}
		public struct ShapeModule
		{
			internal ParticleSystem ps;
			public ParticleSystemShapeType shapeType { get { return ps.shapeType; } set { ps.shapeType = value; } }
			public MeshRenderer meshRenderer { get { return ps.shapeMeshRenderer; } set { ps.shapeMeshRenderer = value; } }
			public SkinnedMeshRenderer skinnedMeshRenderer { get { return ps.shapeSkinnedMeshRenderer; } set { ps.shapeSkinnedMeshRenderer = value; } }
		}
		public EmissionModule emission => new EmissionModule { ps = this };
		public ShapeModule shape => new ShapeModule { ps = this };
		public bool enableEmission { get { return emitting; } set { emitting = value; } }

		public void Play() { Begin(); foreach (var c in Children()) c.Begin(); }
		void Begin() { if (!playing) time = 0; playing = true; }
		public void Clear() { live.Clear(); foreach (var c in Children()) c.live.Clear(); }
		IEnumerable<ParticleSystem> Children() { foreach (var c in GetComponentsInChildren<ParticleSystem>()) if (c != this) yield return c; }

		public void Emit(EmitParams p, int count)
		{
			// This stub ignores the EmitParams and the shape module. Every particle starts at the
			// transform's position and moves in a random direction at startSpeed, where Unity
			// emits from the shape and applies the params.
			for (int i = 0; i < count && live.Count < maxParticles; i++)
				live.Add(new Particle { position = transform.position, velocity = Random.onUnitSphere * startSpeed, startColor = startColor, startSize = startSize, remainingLifetime = startLifetime });
		}
		public int GetParticles(Particle[] into)
		{
			int n = Math.Min(into.Length, live.Count);
			live.CopyTo(0, into, 0, n);
			return n;
		}
		public void SetParticles(Particle[] from, int size)
		{
			live.Clear();
			for (int i = 0; i < size && i < from.Length; i++) live.Add(from[i]);
		}

		// One frame: particles age and move, and a playing system emits at its rate until its duration ends.
		internal void Tick(float dt)
		{
			for (int i = live.Count - 1; i >= 0; i--)
			{
				var p = live[i];
				p.remainingLifetime -= dt;
				p.position += p.velocity * dt;
				if (p.remainingLifetime <= 0) live.RemoveAt(i); else live[i] = p;
			}
			if (!playing) return;
			time += dt;
			if (time >= duration && !loop) { playing = false; return; }
			if (loop) time %= Math.Max(duration, 1e-3f);
			if (!emitting) return;
			owed += rate.constantMax * dt;
			int n = (int)owed;
			owed -= n;
			Emit(default, n);
		}
	}
}
