/*
 * Shows the latest captured screenshot when the panel opens, keeping the old texture if none
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenshotPanel : Panel
{
    public RawImage screenshotRawImage;

    void OnEnable()
    {
        if (CaptureScreenshot.instance.ScreenshotTexture != null)
        {
            screenshotRawImage.texture = CaptureScreenshot.instance.ScreenshotTexture;
        }
    }
}
