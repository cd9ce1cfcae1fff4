// Stand-in for Unity's audio: clips have a length, sources keep playback time without sound, a silent microphone, filter callbacks with silence.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal int samples, frequency;
		public float length => frequency > 0 ? (float)samples / frequency : 0;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			// The channel count and stream flag are dropped and no sample data is kept, so the
			// clip carries only a length.
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public static class AudioSettings
	{
		/// <summary>
		/// Fixed at 44100 in this stub, whereas Unity reports the output device's rate.
		/// </summary>
		public static int outputSampleRate => 44100;
	}

	public class AudioListener : Behaviour
	{
		public static bool pause;
	}

	public class AudioSource : Behaviour
	{
		readonly List<float> shots = new List<float>();
		bool playing;
		float t;
		public AudioClip clip;
		public float volume = 1, pitch = 1, dopplerLevel = 1;
		public bool loop, mute, playOnAwake = true, ignoreListenerPause;
		public Audio.AudioMixerGroup outputAudioMixerGroup;

		public float time
		{
			get { return t; }
			set { t = Math.Max(0, value); }
		}
		void OnEnable() { if (playOnAwake && !playing) Play(); }
		public bool isPlaying => playing || shots.Count > 0;
		public void Play() { if (clip is null) return; playing = true; t = 0; }
		public void Stop() { playing = false; t = 0; shots.Clear(); }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1); }
		public void PlayOneShot(AudioClip c, float volumeScale) { if (!(c is null)) shots.Add(c.length); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip is null) return;
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var s = go.AddComponent<AudioSource>();
			s.clip = clip; s.volume = volume;
			s.Play();
			Object.Destroy(go, clip.length);
		}

		// Advances playback by one frame of unscaled time; a finished clip stops unless it loops.
		internal void Tick(float dt)
		{
			if (AudioListener.pause && !ignoreListenerPause) return;
			dt *= Math.Abs(pitch);
			for (int i = shots.Count - 1; i >= 0; i--) if ((shots[i] -= dt) <= 0) shots.RemoveAt(i);
			if (!playing || !isActiveAndEnabled) return;
			float len = clip is null ? 0 : clip.length;
			t += dt;
			if (t < len) return;
			if (loop && len > 0) t %= len;
			else { playing = false; t = 0; }
		}

		static double owed;
		// Runs a frame of audio: source clocks advance and every OnAudioFilterRead beside a listener or source gets silent samples.
		internal static void Frame()
		{
			float dt = Time.unscaledDeltaTime;
			var sources = FindObjectsOfType<AudioSource>();
			foreach (var s in sources) s.Tick(dt);
			owed += dt * AudioSettings.outputSampleRate;
			int frames = (int)owed;
			owed -= frames;
			if (frames == 0) return;
			var owners = new HashSet<GameObject>();
			foreach (var l in FindObjectsOfType<AudioListener>()) if (l.enabled) owners.Add(l.gameObject);
			foreach (var s in sources) if (s.enabled) owners.Add(s.gameObject);
			// The callback runs here on the main thread with a fresh zeroed stereo buffer, whereas
			// Unity calls OnAudioFilterRead on the audio thread.
			foreach (var go in owners)
				foreach (var (b, m) in MediaFrame.Receivers(go.transform, "OnAudioFilterRead")) MediaFrame.Call(m, b, new object[] { new float[frames * 2], 2 });
		}
	}

	// A microphone that records silence: the position runs on the wall clock so callers polling it see it move.
	public static class Microphone
	{
		static readonly Stopwatch clock = new Stopwatch();
		static AudioClip recording;
		static bool loops;
		public static string[] devices => new[] { "Microphone" };
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
			loops = loop;
			clock.Restart();
			return recording;
		}
		public static void End(string deviceName) { clock.Reset(); recording = null; }
		public static int GetPosition(string deviceName)
		{
			if (recording == null) return 0;
			long p = (long)(clock.Elapsed.TotalSeconds * recording.frequency);
			return (int)(loops ? p % recording.samples : Math.Min(p, recording.samples));
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }
}
