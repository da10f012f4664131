/*
 * Controls the skins slider: it shows the paging buttons on non-mobile and slides once to the
 * newer skins.
 */
using UnityEngine;
using DG.Tweening;

public class SkinsPanel : Panel
{
    public GameObject skinsNextButton;
    public GameObject skinsPrevButton;
    public GameObject skinsExitButton;
    public RectTransform skinsSlider;
    public RectTransform canvas;

    public void SetForNonMobile()
    {
        skinsNextButton.SetActive(true);
        skinsPrevButton.SetActive(true);
    }

    public void ResetSlider()
    {
        skinsSlider.localPosition = Vector3.zero;
    }

    public void SetSliderForNewSkins()
    {
        // A stored flag makes the slide happen only once; later calls put the slider back at its
        // origin.
        if (PlayerPrefs.GetInt("SlideToPositionbuild4Update") == 0)
        {
            PlayerPrefs.SetInt("SlideToPositionbuild4Update", 1);
            // Slides left by 1.77 canvas widths over 1 s after a 0.2 s delay: on a 1080-wide
            // canvas the target is x -1911.6.
            skinsSlider.DOAnchorPosX(canvas.sizeDelta.x * -1.77f, 1f).SetDelay(.2f);
        }
        else ResetSlider();
    }
}
