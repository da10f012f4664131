using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    Text fpsText;
    float totalDeltaTime;
    float frameDeltaTime;
    float avgMSec = 0f;
    float avgFps = 0f;
    float frameMSec;
    float frameFps;
    int width;
    int height;
    int frameCount = 0;
    string text;

    void Awake()
    {
        width = Screen.width;
        height = Screen.height;

        // Expects a Text component on the first child, and Update writes to it every frame.
        fpsText = transform.GetChild(0).GetComponent<Text>();
    }

    void Update()
    {
        frameCount++;
        totalDeltaTime += Time.unscaledDeltaTime;
        // Smoothed delta that moves 10% toward each new delta; e.g. 0.020 s with a 0.010 s frame
        // becomes 0.019 s.
        frameDeltaTime += (Time.unscaledDeltaTime - frameDeltaTime) * 0.1f;

        // Mean over every frame since start or the last ResetCounter, unlike the smoothed frame
        // figures.
        avgMSec = totalDeltaTime / frameCount * 1000f;
        avgFps = 1.0f / (totalDeltaTime / frameCount);
        frameMSec = frameDeltaTime * 1000f;
        frameFps = 1.0f / frameDeltaTime;

        text = string.Format("Avg: {0:0.0} ms ({1:0.} fps) Frame: {2:0.0} ms ({3:0.} fps)",
            avgMSec, avgFps, frameMSec, frameFps);
        fpsText.text = text;
    }

    public void ResetCounter()
    {
        frameCount = 0;
        totalDeltaTime = 0;
        // Starting from zero, the smoothed delta climbs over many frames, so frame fps reads high
        // at first.
        frameDeltaTime = 0;
    }
}
