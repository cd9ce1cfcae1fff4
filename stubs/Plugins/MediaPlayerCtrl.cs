// Stand-in for Easy Movie Texture's MediaPlayerCtrl: loads a video file (the AVI the phone's encoder stand-in writes), reports ready, first frame and end as play time passes (no picture is decoded).
using System.IO;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public delegate void VideoReady();
	public delegate void VideoEnd();
	public delegate void VideoFirstFrameReady();

	public VideoReady OnReady;
	public VideoEnd OnEnd;
	public VideoFirstFrameReady OnVideoFirstFrameReady;

	enum State { NotReady, Loading, Ready, Playing, Stopped, End, Error }

	State state = State.NotReady;
	string file;
	float duration, position, lastTime;
	bool firstFrameShown;

	public void Load(string strFileName)
	{
		file = strFileName.StartsWith("file://") ? strFileName.Substring(7) : strFileName;
		state = State.Loading;
		position = 0f;
		firstFrameShown = false;
	}

	public void Play()
	{
		if (state != State.Ready && state != State.Stopped && state != State.End)
			return;
		if (state == State.End)
			position = 0f;
		state = State.Playing;
		lastTime = Time.realtimeSinceStartup;
	}

	public void Stop()
	{
		if (state == State.Playing || state == State.End)
			state = State.Stopped;
		position = 0f;
	}

	void Update()
	{
		if (state == State.Loading)
		{
			duration = File.Exists(file) ? VideoDuration(file) : -1f;
			state = duration < 0f ? State.Error : State.Ready;
			if (state == State.Ready)
				OnReady?.Invoke();
			return;
		}
		if (state != State.Playing)
			return;
		if (!firstFrameShown)
		{
			firstFrameShown = true;
			OnVideoFirstFrameReady?.Invoke();
			return;
		}
		float now = Time.realtimeSinceStartup;
		position += now - lastTime;
		lastTime = now;
		if (position < duration)
			return;
		state = State.End;
		OnEnd?.Invoke();
	}

	// The length the phone's encoder gives the file in its AVI main header (RIFF "AVI ", LIST hdrl, avih): its frame count
	// times each frame's microseconds; a file without that header plays for no time; an unreadable one fails.
	static float VideoDuration(string path)
	{
		try
		{
			byte[] d = File.ReadAllBytes(path);
			if (d.Length < 52 || System.Text.Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(d, 24, 4) != "avih")
				return 0f;
			return System.BitConverter.ToInt32(d, 32) * 1e-6f * System.BitConverter.ToInt32(d, 48);
		}
		catch (IOException) { return -1f; }
	}
}
