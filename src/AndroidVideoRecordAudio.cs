using UnityEngine;
using System.IO;
using System.Text;

/// <summary>
/// Writes scene audio heard by this listener to a 16-bit PCM WAV file while the Android recorder is
/// recording.
/// </summary>
public class AndroidVideoRecordAudio : MonoBehaviour {

	public string Filename {get; private set;}
	public int NumberOfChannels {get; private set;}
	private int outputRate;

	/// <summary>
	/// Space for the WAV header is reserved at Init and filled by WriteHeader once the data length
	/// is known.
	/// </summary>
	private int headerSize = 44; //default for uncompressed wav
	private FileStream fileStream;
	private readonly object streamLock = new object();

	public float OutputVolume = 1.0F;

	public int bytesPerSample = 2;

	public int audioFrameCount = 0;

	public float firstAudioFrameTime = 0f;

	public float mostRecentAudioFrameTime;
	
	private VideoRecorderAndroid recorder;
	
	public void SetVideoRecorder(VideoRecorderAndroid vr) {
		recorder = vr;
	}
	
	public void Init(string name)
	{
		outputRate = AudioSettings.outputSampleRate;
		Filename = name;
		fileStream = new FileStream(name, FileMode.Create);
		
		byte emptyByte = new byte();
		for(int i = 0; i < headerSize; i++) //preparing the header
		{
			fileStream.WriteByte(emptyByte);
		}
		audioFrameCount = 0;
		firstAudioFrameTime = 0f;
	}
	
	public void OnDestroy()
	{
		if (File.Exists(Filename)) {
			DeleteTemporaryFiles();
		}
	}
	
	public void DeleteTemporaryFiles() {
		if (File.Exists(Filename)) {
			File.Delete(Filename);
		}
	}


	public void Init(string name, float outputVolume)
	{
		OutputVolume = outputVolume;
		Init(name);
	}
	
	void OnAudioFilterRead(float[] data, int channels)
	{
		// Channel count is taken from the audio callback; WriteHeader relies on it having run at
		// least once.
		NumberOfChannels = channels;
		
		// Runs on the audio thread; recorder must have been set with SetVideoRecorder before audio
		// arrives.
		if (recorder.IsRecording) {

			// Zero marks "no frame yet", so the first recorded buffer sets the start time.
			if (firstAudioFrameTime == 0f) {
				firstAudioFrameTime = Time.realtimeSinceStartup;
			}
			mostRecentAudioFrameTime = Time.realtimeSinceStartup;

		    //converts the data array from float to short, because .wav format contains data in short format
		    short[] intData = new short[data.Length];
		    byte[] bytesData = new byte[data.Length * 2];
		
		    int rescaleFactor = 32767; //to convert float to Int16
		
		    for (int i = 0; i < data.Length; i++)
		    {
				// converts float to short (double bytes)
		        intData[i] = (short)(data[i] * rescaleFactor);
				// converts short to byte (single bytes)
				byte[] byteArr = new byte[2];
				byteArr = System.BitConverter.GetBytes(intData[i]);
		        byteArr.CopyTo(bytesData, i * 2);
		    }
			lock (streamLock) {
			if (fileStream.CanWrite) { // sanity check, sometimes OnAudioFilterRead() was being called AFTER StopRecording()
		    	fileStream.Write(bytesData, 0, bytesData.Length);
			}
			}
			audioFrameCount++;
		}
		
	    // Scaling happens after capture, so the file keeps full volume while playback is quieter.
	    if (OutputVolume != 1.0f) {  // if we have any other sources of audio and shouldn't blast users' ears.
	        for (int i = 0; i < data.Length; i++) {
	            data[i] *= OutputVolume;
			}
		}
	}
	
	public void WriteHeader()
	{
		// Must run after recording stops; the sizes come from the final stream length, and the
		// stream is closed here.
		lock (streamLock) {
		fileStream.Seek(0, SeekOrigin.Begin);

		byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
		fileStream.Write(riff, 0, 4);

		// RIFF size excludes the 8 bytes of "RIFF" and this field, e.g. a 1044-byte file gives
		// 1036.
		byte[] chunkSize = System.BitConverter.GetBytes(fileStream.Length - 8);
		fileStream.Write(chunkSize, 0, 4);

		byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
		fileStream.Write(wave, 0, 4);

		byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
		fileStream.Write(fmt, 0, 4);

		byte[] subChunk1 = System.BitConverter.GetBytes(16);
		fileStream.Write(subChunk1, 0, 4);

		ushort one = 1;

		byte[] audioFormat = System.BitConverter.GetBytes(one);			  // 1 for Pulse Code Modulation https://en.wikipedia.org/wiki/Pulse-code_modulation
		fileStream.Write(audioFormat, 0, 2);

		byte[] numChannels = System.BitConverter.GetBytes(NumberOfChannels); // mono/stero	https://en.wikipedia.org/wiki/Monaural_(disambiguation)
		fileStream.Write(numChannels, 0, 2);

		byte[] sampleRate = System.BitConverter.GetBytes(outputRate);
		fileStream.Write(sampleRate, 0, 4);

		// With 44100 Hz, 2 bytes and 2 channels this is 176400 bytes per second.
		byte[] byteRate = System.BitConverter.GetBytes(outputRate * bytesPerSample * NumberOfChannels);    // sampleRate * bytesPerSample * number of channels, here 44100*2*2
		fileStream.Write(byteRate, 0, 4);

		ushort blockAlign = (ushort) (NumberOfChannels * bytesPerSample); //block align: the number of bytes for one sample including all channels.
		byte[] blockAlignB = System.BitConverter.GetBytes(blockAlign);
		fileStream.Write(blockAlignB, 0, 2);

		ushort bps = 16;
		byte[] bitsPerSample = System.BitConverter.GetBytes(bps);
		fileStream.Write(bitsPerSample, 0, 2);

		byte[] datastring = System.Text.Encoding.UTF8.GetBytes("data");
		fileStream.Write(datastring, 0, 4);

		// Data size is everything after the 44-byte header, e.g. 1044 - 44 = 1000.
		byte[] subChunk2 = System.BitConverter.GetBytes(fileStream.Length - headerSize);
		fileStream.Write(subChunk2, 0, 4);

		fileStream.Close();
		}
	}
}
