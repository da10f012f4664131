using UnityEngine;
using UnityEngine.Video;
using System.Collections;
using UnityEngine.UI;

public class TutorialPanel : Panel
{
    public VideoPlayer tutorialPlayer;
    public Text tutorialText;
    [TextArea]
    public string attackString;
    [TextArea]
    public string sprintString;

    public void RestartTutorialVideo()
    {
        tutorialPlayer.gameObject.SetActive(true);
        tutorialPlayer.isLooping = true;
        tutorialPlayer.Play();
        // The frame is set after Play so a replay starts from the first frame.
        tutorialPlayer.frame = 0;
    }

    /// <summary>
    /// Runs for as long as the coroutine is left going. It shows the attack text before frame 60 and
    /// the sprint text from frame 60, and depends on the video looping back to its start.
    /// </summary>
    public IEnumerator ChangeTutorialTextCoroutine()
    {
        while (true)
        {
            yield return new WaitUntil(() => tutorialPlayer.frame < 60);
            tutorialText.text = attackString;
            yield return new WaitUntil(() => tutorialPlayer.frame >= 60);
            tutorialText.text = sprintString;
        }
    }

    public void StopTutorialVideo()
    {
        tutorialPlayer.Stop();
        tutorialPlayer.gameObject.SetActive(false);
        Resources.UnloadUnusedAssets();
    }
}
