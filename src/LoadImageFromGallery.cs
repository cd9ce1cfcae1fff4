/*
 * Asks the native gallery for one image and reports the outcome to PlayMaker state machines: a
 * denied permission, a missing file or a loaded texture. Each outcome sends its event only when
 * both its FSM and its event name are set. On success the texture goes into the shared PlayMaker
 * event data before the event is sent.
 */
using UnityEngine;
using System.IO;
using HutongGames.PlayMaker;

public class LoadImageFromGallery : MonoBehaviour
{
	/// <summary>
	/// Pairs a target state machine with the name of the event to send it.
	/// </summary>
	[System.Serializable]
	public struct FSMEvent
	{
		public PlayMakerFSM fsm;
		public string eventName;
	}

	public FSMEvent PermissionFailedEvent;
	public FSMEvent SuccessCallbackEvent;
	public FSMEvent FileDoesntExistEvent;

	public void RequestImage()
	{
		NativeGallery.Permission permissionFlag = NativeGallery.GetImageFromGallery( new NativeGallery.MediaPickCallback( ReceivedImageCallback ), string.Empty, "image/*", -1 );
		if( permissionFlag == NativeGallery.Permission.Denied )
		{
			if( PermissionFailedEvent.fsm != null && !string.IsNullOrEmpty( PermissionFailedEvent.eventName ) )
				PermissionFailedEvent.fsm.SendEvent( PermissionFailedEvent.eventName );
		}
	}

	public void ReceivedImageCallback( string path )
	{
		if( File.Exists( path ) == false )
		{
			if( FileDoesntExistEvent.fsm != null && !string.IsNullOrEmpty( FileDoesntExistEvent.eventName ) )
				FileDoesntExistEvent.fsm.SendEvent( FileDoesntExistEvent.eventName );

			return;
		}
		else
        {
			Texture2D loadedTexture = NativeGallery.LoadImageAtPath( path, 512, false, false, false );
			if( SuccessCallbackEvent.fsm != null && !string.IsNullOrEmpty( SuccessCallbackEvent.eventName ) )
			{
				HutongGames.PlayMaker.Fsm.EventData.TextureData = loadedTexture;
				SuccessCallbackEvent.fsm.SendEvent( SuccessCallbackEvent.eventName );
			}
		}
	}
}
