/*
 * On press down, flashes the screen-capture sprite. If the active page has the code
 * colouranalysisbear and an extracted texture, it copies that texture's pixels into a new texture.
 * Each check that fails shows its own toast message.
 */
using UnityEngine;
using System;

public class SaveExtractedTexture : MonoBehaviour {

    void OnPress(bool isDown) {
        if (isDown) {

            // Fades the flash sprite from 0.9 alpha to 0 over one second.
            var tween = TweenAlpha.Begin(ScreenCaptureManager.Instance.flashSprite.gameObject, 1.0f, 0.0f);
            tween.from = 0.9f;

            if (ColARManager.Instance != null && ColARManager.Instance.ActivePage != null) {
                if (ColARManager.Instance.ActivePage.PageCode == "colouranalysisbear") {
                    ColARPage page = ColARManager.Instance.ActivePage as ColARPage;
                    if (page.ExtractedTexture != null) {
                        DateTime now = DateTime.Now;
                        string filename = "Quiver_" + now.Ticks + ".png";

                        // The copy matches the source size, uses RGB24 and has no mipmaps; it is
                        // destroyed again a few lines below, still inside this handler.
                        Texture2D copiedTexture = new Texture2D(
                            page.ExtractedTexture.width, 
                            page.ExtractedTexture.height, 
                            TextureFormat.RGB24, 
                            false
                        );
                        copiedTexture.SetPixels(page.ExtractedTexture.GetPixels());

                        Destroy(copiedTexture);

                        Toast.Instance.AddMessage("Texture Captured");

                    } else {
                        Toast.Instance.AddMessage("There's No Extracted Texture!");
                    }
                } else {
                    Toast.Instance.AddMessage("Active page isn't Colour Analysis Bear!");
                }
            } else {
                Toast.Instance.AddMessage("No ColARManager or No Active Page!");
            }
        }
    }
}
