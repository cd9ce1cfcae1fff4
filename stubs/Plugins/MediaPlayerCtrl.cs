// Stand-in for Easy Movie Texture's MediaPlayerCtrl: loads a video file, reports ready, first frame and end as play time passes (no picture is decoded).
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

	// The length an MP4 file gives in its movie header (moov/mvhd); a file without one plays for no time; an unreadable one fails.
	static float VideoDuration(string path)
	{
		try
		{
			byte[] data = File.ReadAllBytes(path);
			return MovieHeaderDuration(data, 0, data.Length);
		}
		catch (IOException) { return -1f; }
	}

	static float MovieHeaderDuration(byte[] d, int start, int end)
	{
		for (int at = start; at + 8 <= end;)
		{
			long size = BigEndian(d, at, 4);
			string type = System.Text.Encoding.ASCII.GetString(d, at + 4, 4);
			int header = 8;
			if (size == 1 && at + 16 <= end) { size = BigEndian(d, at + 8, 8); header = 16; }
			else if (size == 0) size = end - at;
			if (size < header || at + size > end)
				break;
			if (type == "moov")
				return MovieHeaderDuration(d, at + header, (int)(at + size));
			if (type == "mvhd" && size >= header + 32)
			{
				int b = at + header, wide = d[b] == 1 ? 4 : 0;
				long timescale = BigEndian(d, b + 12 + 2 * wide, 4), duration = BigEndian(d, b + 16 + 2 * wide, 4 + wide);
				return timescale > 0 ? (float)duration / timescale : 0f;
			}
			at += (int)size;
		}
		return 0f;
	}

	static long BigEndian(byte[] d, int at, int count)
	{
		long v = 0;
		for (int i = 0; i < count; i++)
			v = v << 8 | d[at + i];
		return v;
	}
}
