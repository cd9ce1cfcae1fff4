// Stand-in for the app's Java video encoder and muxer: frames handed by texture id are written as JPEG frames of an
// AVI file, and muxing writes those frames with the mixed WAV audio into the final AVI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using StbImageWriteSharp;
using UnityEngine;

namespace PhoneStandIn
{
	public class AndroidVideoCapture
	{
		int width, height, bitRate;
		float fps;
		string output, callbackObject, onSuccess, onError;
		List<byte[]> frames;

		public bool Initialize(Activity activity) => activity != null;
		public bool initCapturing(int w, int h, float frameRate, int videoBitRate)
		{
			width = w; height = h; fps = frameRate; bitRate = videoBitRate;
			return w > 0 && h > 0 && frameRate > 0;
		}
		public bool startCapturing(string filename)
		{
			if (width == 0 || frames != null) return false;
			output = filename;
			frames = new List<byte[]>();
			return true;
		}
		// Reads the texture's pixels as GL would (rows bottom-up) and stores them upright as one JPEG frame.
		public bool captureFrame(int textureId)
		{
			var t = Texture.StandInFind(textureId);
			if (frames == null || t == null) return false;
			Color32[] px = t.StandInPixels;
			var rgb = new byte[width * height * 3];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int sx = x * t.width / width, sy = (height - 1 - y) * t.height / height;
					Color32 c = px[sy * t.width + sx];
					int o = (y * width + x) * 3;
					rgb[o] = c.r; rgb[o + 1] = c.g; rgb[o + 2] = c.b;
				}
			using var ms = new MemoryStream();
			new ImageWriter().WriteJpg(rgb, width, height, ColorComponents.RedGreenBlue, ms, 80);
			frames.Add(ms.ToArray());
			return true;
		}
		public bool stopCapturing()
		{
			if (frames == null) return false;
			Avi.Write(output, width, height, fps, frames, null, 0, 0);
			frames = null;
			return true;
		}
		public bool AddMuxingCallback(string gameObject, string successMethod, string errorMethod)
		{
			callbackObject = gameObject; onSuccess = successMethod; onError = errorMethod;
			return true;
		}
		public bool MuxAudioVideo(string video, string audio, string output, int sampleRate, int channels, int bytesPerSample)
		{
			return Mux(video, new[] { (audio, 1f) }, output, sampleRate, channels, bytesPerSample);
		}
		public bool MuxAudioVideo(string video, string audio1, float volume1, string audio2, float volume2, string output, int sampleRate, int channels, int bytesPerSample)
		{
			return Mux(video, new[] { (audio1, volume1), (audio2, volume2) }, output, sampleRate, channels, bytesPerSample);
		}
		// Runs in the background; the app hears of the result through its muxing callback object.
		bool Mux(string video, (string file, float volume)[] tracks, string output, int sampleRate, int channels, int bytesPerSample)
		{
			if (!File.Exists(video) || bytesPerSample != 2) return false;
			foreach (var t in tracks) if (!File.Exists(t.file)) return false;
			Task.Run(() =>
			{
				try
				{
					var (w, h, rate, frames) = Avi.Read(video);
					short[] mix = null;
					foreach (var (file, volume) in tracks)
					{
						byte[] wav = File.ReadAllBytes(file);
						int n = Math.Max(0, (wav.Length - 44) / 2);
						if (mix == null || mix.Length < n) Array.Resize(ref mix, n);
						for (int i = 0; i < n; i++) mix[i] = (short)Math.Clamp(mix[i] + BitConverter.ToInt16(wav, 44 + i * 2) * volume, short.MinValue, short.MaxValue);
					}
					var pcm = new byte[(mix?.Length ?? 0) * 2];
					if (mix != null) Buffer.BlockCopy(mix, 0, pcm, 0, pcm.Length);
					Avi.Write(output, w, h, rate, frames, pcm, sampleRate, channels);
					Phone.UnitySendMessage(callbackObject, onSuccess, "");
				}
				catch (Exception e) { Phone.UnitySendMessage(callbackObject, onError, e.Message); }
			});
			return true;
		}
		public bool DeleteFile(string path)
		{
			if (!File.Exists(path)) return false;
			File.Delete(path);
			return true;
		}
	}

	// A minimal AVI (RIFF) file: one MJPEG video stream and, when given, one 16-bit PCM audio stream.
	static class Avi
	{
		public static void Write(string path, int w, int h, float fps, List<byte[]> frames, byte[] pcm, int rate, int channels)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			using var f = new BinaryWriter(File.Create(path));
			void Id(string s) => f.Write(Encoding.ASCII.GetBytes(s));
			void Ints(params int[] v) { foreach (int i in v) f.Write(i); }
			long Open(string kind, string type) { Id(kind); f.Write(0); long at = f.BaseStream.Position; if (type != null) Id(type); return at; }
			void Close(long at) { long end = f.BaseStream.Position; f.Seek((int)at - 4, SeekOrigin.Begin); f.Write((int)(end - at)); f.Seek((int)end, SeekOrigin.Begin); }
			bool audio = pcm != null && pcm.Length > 0;
			int align = channels * 2, max = 0;
			foreach (var fr in frames) max = Math.Max(max, fr.Length);
			long riff = Open("RIFF", "AVI "), hdrl = Open("LIST", "hdrl");
			Id("avih"); f.Write(56); Ints((int)(1e6 / fps), 0, 0, 0x10, frames.Count, 0, audio ? 2 : 1, max, w, h, 0, 0, 0, 0);
			long strl = Open("LIST", "strl");
			Id("strh"); f.Write(56); Id("vids"); Id("MJPG"); Ints(0, 0, 0, 1000, (int)Math.Round(fps * 1000), 0, frames.Count, max, -1, 0); f.Write((short)0); f.Write((short)0); f.Write((short)w); f.Write((short)h);
			Id("strf"); f.Write(40); Ints(40, w, h); f.Write((short)1); f.Write((short)24); Id("MJPG"); Ints(w * h * 3, 0, 0, 0, 0);
			Close(strl);
			if (audio)
			{
				strl = Open("LIST", "strl");
				Id("strh"); f.Write(56); Id("auds"); f.Write(0); Ints(0, 0, 0, align, rate * align, 0, pcm.Length / align, pcm.Length, -1, align); f.Write(0L);
				Id("strf"); f.Write(18); f.Write((short)1); f.Write((short)channels); Ints(rate, rate * align); f.Write((short)align); f.Write((short)16); f.Write((short)0);
				Close(strl);
			}
			Close(hdrl);
			long movi = Open("LIST", "movi");
			var index = new List<(string id, int offset, int size)>();
			void Chunk(string id, byte[] data)
			{
				index.Add((id, (int)(f.BaseStream.Position - movi), data.Length));
				Id(id); f.Write(data.Length); f.Write(data);
				if ((data.Length & 1) == 1) f.Write((byte)0);
			}
			foreach (var fr in frames) Chunk("00dc", fr);
			if (audio) Chunk("01wb", pcm);
			Close(movi);
			Id("idx1"); f.Write(index.Count * 16);
			foreach (var (id, offset, size) in index) { Id(id); Ints(0x10, offset, size); }
			Close(riff);
		}

		public static (int w, int h, float fps, List<byte[]> frames) Read(string path)
		{
			using var r = new BinaryReader(File.OpenRead(path));
			var frames = new List<byte[]>();
			int w = 0, h = 0; float fps = 30;
			r.ReadBytes(12);
			while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
			{
				string id = Encoding.ASCII.GetString(r.ReadBytes(4));
				int size = r.ReadInt32();
				if (id == "LIST") { r.ReadBytes(4); continue; }
				byte[] data = r.ReadBytes(size);
				if ((size & 1) == 1) r.ReadByte();
				if (id == "avih") { fps = 1e6f / BitConverter.ToInt32(data, 0); w = BitConverter.ToInt32(data, 32); h = BitConverter.ToInt32(data, 36); }
				else if (id == "00dc") frames.Add(data);
			}
			return (w, h, fps, frames);
		}
	}
}
