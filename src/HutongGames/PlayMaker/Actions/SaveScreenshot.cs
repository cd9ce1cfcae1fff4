/*
 * Encodes a texture as JPG or PNG, writes it to the pictures folder given by
 * QuiverHelperFunctions, and registers the file with the gallery. Afterwards it tells
 * ScreenCaptureManager, if an instance exists, that the save is complete.
 */
using System.IO;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.File)]
[Tooltip("Saves a Screenshot")]
public class SaveScreenshot : FsmStateAction
{
    public enum FileType
    {
        JPG = 0,
        PNG = 1
    }

    [RequiredField] public FsmTexture TextureToSave;
    public FsmString Filename;
    /// <summary>
    /// Picks both the encoder and the file extension; any value other than JPG is written as PNG.
    /// </summary>
    public FileType fileType;

    public override void Reset()
    {
    }

    public override void OnEnter()
    {
        string fullpath =string.Empty;
        //get the pictures path (this will ensure the picture is readable from outside of the app)
        string picturesPath = QuiverHelperFunctions.GetPicturesPath();
		
        if (fileType == FileType.JPG)
        {
            // Filename is used without an extension, and .jpg is appended here; the texture is
            // cast to Texture2D for encoding.
            fullpath = Path.Combine(picturesPath, Filename.Value + ".jpg");
            File.WriteAllBytes(fullpath, (TextureToSave.Value as Texture2D).EncodeToJPG());
        }
        else
        {
            fullpath = Path.Combine(picturesPath, Filename.Value + ".png");
            File.WriteAllBytes(fullpath, (TextureToSave.Value as Texture2D).EncodeToPNG());
        }

        QuiverHelperFunctions.AddMediaToGallery(fullpath);

        if (ScreenCaptureManager.Instance != null)
        {
            ScreenCaptureManager.Instance.ScreenshotSaveToPhotoAlbumComplete();
        }

  
        Finish();
    }
}
}
