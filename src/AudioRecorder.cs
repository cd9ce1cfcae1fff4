using UnityEngine;
using System.IO;
using System.Text;

/// <summary>
/// Writes scene audio to a 16-bit stereo PCM WAV file while the recorder is recording.
/// </summary>
public class AudioRecorder : MonoBehaviour {

	public string Filename {get; private set;}
	private int outputRate;

	private int headerSize = 44; //default for uncompressed wav
	private FileStream fileStream;
	private readonly object streamLock = new object();

	public float OutputVolume = 1.0F;
	
	private VideoRecorder recorder;
	
	public void SetVideoRecorder(VideoRecorder vr) {
		recorder = vr;
	}
	
	public void Init(string name)
	{
		outputRate = AudioSettings.outputSampleRate;

		Filename = name;
		fileStream = new FileStream(name, FileMode.Create);
		
		byte emptyByte = new byte();

		// Reserves 44 zero bytes so WriteHeader can later overwrite them in place.
		for(int i = 0; i < headerSize; i++) //preparing the header
		{
			fileStream.WriteByte(emptyByte);
		}
	}


	public void Init(string name, float outputVolume)
	{
		OutputVolume = outputVolume;
		Init(name);
	}
	
	void OnAudioFilterRead(float[] data, int channels)
	{
		// Runs on the audio thread; SetVideoRecorder must be called before audio starts.
		if (recorder.IsRecording) {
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
		}
		
	    // Applied after capture, so only what the user hears is quieter.
	    if (OutputVolume != 1.0f) {  // if we have any other sources of audio and shouldn't blast users' ears.
	        for (int i = 0; i < data.Length; i++) {
	            data[i] *= OutputVolume;
			}
		}
	}
	
	/// <summary>
	/// Call once after recording; seeks back over the reserved header and closes the stream.
	/// </summary>
	public void WriteHeader()
	{
		lock (streamLock) {
		fileStream.Seek(0, SeekOrigin.Begin);

		byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
		fileStream.Write(riff, 0, 4);

		byte[] chunkSize = System.BitConverter.GetBytes(fileStream.Length - 8);
		fileStream.Write(chunkSize, 0, 4);

		byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
		fileStream.Write(wave, 0, 4);

		byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
		fileStream.Write(fmt, 0, 4);

		byte[] subChunk1 = System.BitConverter.GetBytes(16);
		fileStream.Write(subChunk1, 0, 4);

		ushort one = 1;
		ushort two = 2;

		byte[] audioFormat = System.BitConverter.GetBytes(one);
		fileStream.Write(audioFormat, 0, 2);
		
		// The header always declares two channels, whatever channel count the audio callback
		// delivers.
		byte[] numChannels = System.BitConverter.GetBytes(two);
		fileStream.Write(numChannels, 0, 2);

		byte[] sampleRate = System.BitConverter.GetBytes(outputRate);
		fileStream.Write(sampleRate, 0, 4);

		// outputRate * 2 bytes * 2 channels, e.g. 44100 gives 176400.
		byte[] byteRate = System.BitConverter.GetBytes(outputRate * 4);	// sampleRate * bytesPerSample*number of channels, here 44100*2*2
		fileStream.Write(byteRate, 0, 4);

		ushort blockAlign = 4;
		fileStream.Write(System.BitConverter.GetBytes(blockAlign), 0, 2);

		ushort bps = 16;
		byte[] bitsPerSample = System.BitConverter.GetBytes(bps);
		fileStream.Write(bitsPerSample, 0, 2);

		byte[] datastring = System.Text.Encoding.UTF8.GetBytes("data");
		fileStream.Write(datastring, 0, 4);

		// Data size excludes the 44-byte header.
		byte[] subChunk2 = System.BitConverter.GetBytes(fileStream.Length - headerSize);
		fileStream.Write(subChunk2, 0, 4);

		fileStream.Close();
		}
	}
}
