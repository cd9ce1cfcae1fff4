/*
 * Starts native style transfer on a texture and delivers each finished painting to listeners. The
 * static native callback only queues index and size into a static list. Update then takes one
 * queued result at a time, no more often than MinimumDelayBetweenPaintings seconds, and builds a
 * texture from it. It passes that texture to the C# event and to every configured PlayMaker event,
 * keeping only the newest texture and destroying the previous one.
 */
using UnityEngine;
using System.Collections.Generic;

public class NeuralStyleTransfer : MonoBehaviour
{
    /// <summary>
    /// Static so the static native callback can tell whether this component still exists; when
    /// false, results are freed instead of queued.
    /// </summary>
    static bool scriptIsAlive = false;
    public float MinimumDelayBetweenPaintings = 1.0f;

    Texture2D paintedTexture;

    public delegate void NewPaintingReady( Texture2D newPainting );
    public event NewPaintingReady onNewPaintingReady;

    [System.Serializable]
    public struct PlaymakerNewPaintingReadyCallback
    {
        public PlayMakerFSM FSM;
        public string EventName;
    }

    public PlaymakerNewPaintingReadyCallback[] onNewPaintingPlayMakerEvent;

    /// <summary>
    /// Static because the native callback is static; cleared whenever a new transfer starts or
    /// painting is cancelled.
    /// </summary>
    static List<NewPainting> NewPaintings = new List<NewPainting>();

    // Holds the print delegate handed to the plugin, which keeps it, so it is not collected.
    static NeuralStyleTransferPlugin.UnityPrintCallback printCallback = UnityPrintCallback;

    /// <summary>
    /// Realtime timestamp at which the last painting was delivered.
    /// </summary>
    float timeSinceLastPainting = 0f;

    struct NewPainting
    {
        public int index;
        public int width;
        public int height;
    }

	/// <summary>
	/// Used to initialize on startup.
	/// </summary>
	void Start()
    {
        scriptIsAlive = true;
        NeuralStyleTransferPlugin.SetPrintCallback(printCallback);
    }

    void OnDestroy()
    {
        scriptIsAlive = false;

        if ( paintedTexture != null)
            Destroy(paintedTexture);
    }

    [AOT.MonoPInvokeCallback( typeof( NeuralStyleTransferPlugin.UnityPrintCallback ) )]
    public static void UnityPrintCallback( string s )
    {
        Logger.Log( "NeuralStyleTransfer", "NeuralStyleTransfer: " + s );
    }

    public void CancelPainting()
    {
        NewPaintings.Clear();
        NeuralStyleTransferPlugin.cancelPainting();
    }

    public void DoStyleTransfer( Texture2D texture, string fullModelPath )
    {
        // Uses a 512 pixel maximum dimension and 3 octaves, and does nothing if a transfer is
        // already running.
        if ( NeuralStyleTransferPlugin.isRunning() == false )
        {
            int processMaxDimension = 512;
            int processOctaveCount = 3;

            NewPaintings.Clear ();
            NeuralStyleTransferPlugin.StyleTransfer( texture, processMaxDimension, processOctaveCount, fullModelPath, callback );
        }
    }

    public void DoStyleTransfer( Texture2D texture, int processMaxDimension, int processOctaveCount, string fullModelPath)
    {
        if (NeuralStyleTransferPlugin.isRunning() == false)
        {
            NewPaintings.Clear();
            NeuralStyleTransferPlugin.StyleTransfer(texture, processMaxDimension, processOctaveCount, fullModelPath , callback);
        }
    }

    [AOT.MonoPInvokeCallback(typeof(NeuralStyleTransferPlugin.StyleTransferCallback))]
    public static void callback( int index, int width, int height )
    {
        // When the component is gone, the native result is released at once, since no Update will
        // fetch it.
        if ( scriptIsAlive )
        {
            NewPainting newPainting;

            newPainting.width = width;
            newPainting.height = height;
            newPainting.index = index;

            NewPaintings.Add( newPainting );
        }
        else
        {
            NeuralStyleTransferPlugin.FreeProcessedImage( index );
        }
    }

	void Update ()
	{
        // With a 1 second delay and three results queued together, they are delivered about one
        // second apart.
        if (NewPaintings.Count > 0 && Time.realtimeSinceStartup - timeSinceLastPainting > MinimumDelayBetweenPaintings)
        {
            timeSinceLastPainting = Time.realtimeSinceStartup;
            NewPainting guiInfo = NewPaintings[0];
            NewPaintings.RemoveAt(0);

            if (paintedTexture != null)
                Destroy(paintedTexture);

            // GetProcessedImage also frees the native result, so the index must not be used again.
            paintedTexture = NeuralStyleTransferPlugin.GetProcessedImage( guiInfo.index, guiInfo.width, guiInfo.height );

            if( onNewPaintingReady != null)
            {
                onNewPaintingReady( paintedTexture );
            }

            foreach( PlaymakerNewPaintingReadyCallback fsmInfo in onNewPaintingPlayMakerEvent )
            {
                if ( fsmInfo.FSM != null && !string.IsNullOrEmpty( fsmInfo.EventName ) )
                {
                    // Every FSM receives the same texture through the shared event data, set just
                    // before each send.
                    HutongGames.PlayMaker.Fsm.EventData.TextureData = paintedTexture;
                    fsmInfo.FSM.SendEvent( fsmInfo.EventName );
                }
            }
        }
    }
}
