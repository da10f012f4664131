using System.Collections;
using UnityEngine;

/// <summary>
/// Captures the screen at the end of a frame and makes a copy with the game's logo stamped in
/// the bottom-right corner, which the share buttons send.
/// </summary>
public class CaptureScreenshot : MonoBehaviour {
	public static CaptureScreenshot instance;

	public enum ScreenshotType {
		IN_GAME,
		UNLOCKED_SKIN
	}

	public Texture2D logo;
	public int logoMargin = 16;

	public Texture2D ScreenshotTexture;
	public Texture2D ScreenshotWithLogoTexture;
	public ScreenshotType lastScreenshotType;
	public bool isDone;

	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Destroy (this);
			return;
		}

		if (logo == null) {
			logo = new Texture2D (64, 64);
		}
	}

	/// <summary>
	/// The previous capture is dropped at once, so waiting for ScreenshotTexture (or isDone)
	/// waits for this capture.
	/// </summary>
	public void TakeScreenshot (ScreenshotType screenshotType) {
		ClearScreenshots ();
		lastScreenshotType = screenshotType;
		StartCoroutine (CaptureCoroutine ());
	}

	/// <summary>
	/// Captures at the end of the next frame, the first one drawn with the layout that callers
	/// switch to at the end of this one.
	/// </summary>
	private IEnumerator CaptureCoroutine () {
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		ScreenshotTexture = ScreenCapture.CaptureScreenshotAsTexture ();
		CreateScreenshotwithLogo ();
		isDone = true;
	}

	/// <summary>
	/// Copies the capture and blends the logo over it by its alpha.
	/// </summary>
	public void CreateScreenshotwithLogo () {
		int width = ScreenshotTexture.width;
		int height = ScreenshotTexture.height;
		Color[] pixels = ScreenshotTexture.GetPixels ();
		Color[] logoPixels = logo.GetPixels ();

		int left = width - logo.width - logoMargin;
		int bottom = logoMargin;

		for (int y = 0; y < logo.height; y++) {
			for (int x = 0; x < logo.width; x++) {
				int px = left + x;
				int py = bottom + y;
				Color logoPixel = logoPixels [y * logo.width + x];
				Color pixel = pixels [py * width + px];
				float a = logoPixel.a;
				pixels [py * width + px] = new Color (pixel.r + (logoPixel.r - pixel.r) * a, pixel.g + (logoPixel.g - pixel.g) * a, pixel.b + (logoPixel.b - pixel.b) * a, pixel.a + (1f - pixel.a) * a);
			}
		}

		ScreenshotWithLogoTexture = new Texture2D (width, height);
		ScreenshotWithLogoTexture.SetPixels (pixels);
		ScreenshotWithLogoTexture.Apply ();
	}

	public void ClearScreenshots () {
		ScreenshotTexture = null;
		ScreenshotWithLogoTexture = null;
		isDone = false;
	}
}
