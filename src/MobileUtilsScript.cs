/*
 * Shows an on-screen frame-time and FPS readout with a Reset button. Update adds up unscaled frame
 * time and counts frames, and OnGUI averages them over everything counted since the last reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class MobileUtilsScript : MonoBehaviour {
    private float deltaTime;
    private float msec;
    private float fps;
    private int width, height,frameCount;
    private GUIStyle style;
    private Rect rect,rectButton;
    private string text;


    private void Awake() {
        width = Screen.width;
        height = Screen.height;
        style = new GUIStyle();
        // Sizes are integer percentages of the screen height taken once in Awake. For a height of
        // 1920, the label is 76 px tall (7680 / 100 truncated) and the font is 76. The button then
        // starts at y = 106 and is 115 tall.
        rect = new Rect(0, 0, width, height * 4 / 100);
        rectButton = new Rect(0, height * 4 / 100 + 30, 200, height * 6 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = height * 4 / 100;

        style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
    }

    private void Update() {
        frameCount++;
        deltaTime += Time.unscaledDeltaTime;
    }

    void OnGUI() {
        // Before the first Update, and after Reset until the next one, no frame is counted, so
        // the last values are kept.
        if (frameCount > 0) {
            // This is an average over all frames since the last reset. For example, 2 s over 120
            // frames gives 16.7 ms and 60 fps.
            msec = deltaTime / frameCount * 1000f;
            fps = 1 / (deltaTime / frameCount);
        }
        text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);

        if (GUI.Button(rectButton, "Reset")) {
            frameCount = 0;
            deltaTime = 0;
        }
    }
}
