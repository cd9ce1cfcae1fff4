/*
 * Binds the native style transfer library and converts between Unity textures and the raw pixel
 * buffers it works on. Pixel arrays are pinned only for the length of each native call, and the
 * result callback is held in a static field.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

public class NeuralStyleTransferPlugin
{
    private const string dllName = "NeuralStyleTransfer";

	[DllImport( "NeuralStyleTransfer" )]
	public static extern void SetPrintCallback( UnityPrintCallback callback );

    public delegate void UnityPrintCallback( string s );

    [DllImport ("NeuralStyleTransfer")]
	private static extern void StyleTransfer_MT (IntPtr image, int imageWidth, int imageHeight, int processingMaxDimension, int numberOfOctaves, string modelPath, StyleTransferCallback callback );

    public delegate void StyleTransferCallback(int index, int width, int height);

    // Holds the delegate passed to native code so it stays alive until the plugin invokes it.
    private static StyleTransferCallback activeCallback;

    [DllImport("NeuralStyleTransfer")]
    private static extern void GetProcessedImage( int imageIndex, IntPtr image );

    [DllImport("NeuralStyleTransfer")]
    public static extern void FreeProcessedImage( int imageIndex );

    [DllImport("NeuralStyleTransfer")]
    public static extern bool isRunning();

    [DllImport("NeuralStyleTransfer")]
    public static extern void cancelPainting();

    public static void StyleTransfer(Texture2D tex, int processingMaxDimension, int numberOfOctaves, string modelPath, StyleTransferCallback callback )
    {
        var pixels = tex.GetPixels32();
        // Pins the pixel array so the garbage collector cannot move it while the native side reads
        // it; the pin is released after the call returns.
        var pixelsHandle = GCHandle.Alloc(pixels, GCHandleType.Pinned);

        activeCallback = callback;
        StyleTransfer_MT(pixelsHandle.AddrOfPinnedObject(), tex.width, tex.height, processingMaxDimension, numberOfOctaves, modelPath, activeCallback );

        pixelsHandle.Free();
    }

	public static Texture2D GetProcessedImage( int index, int width, int height )
    {
		// The texture is created at the reported size, and its pixel array serves as the buffer
		// the native side fills.
		Texture2D tex = new Texture2D( width, height, TextureFormat.ARGB32, false );
      	Color32[] pixels = tex.GetPixels32();

		var pixelsHandle = GCHandle.Alloc(pixels, GCHandleType.Pinned);

		GetProcessedImage( index, pixelsHandle.AddrOfPinnedObject() );

		tex.SetPixels32( pixels );
		tex.Apply();

		pixelsHandle.Free();

        // Releases the native copy, so each index can be fetched only once.
        FreeProcessedImage( index );

        return tex;
	}
}
