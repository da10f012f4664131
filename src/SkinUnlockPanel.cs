/*
 * Fills the unlock screen from a SkinController: background, name and colour, then hammer and body
 * Spine skins, with the body and mouth slots tinted. Each skeleton is awaited before use, so the
 * coroutine can be started right after activation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;

public class SkinUnlockPanel : Panel
{
    public Image unlockedSkinBackgroundImage;
    public Text unlockedSkinNameText;
    public SkeletonGraphic unlockedSkinAnimation;
    public SkeletonGraphic unlockedHammerAnimation;
    public GameObject twitterButton;
    public GameObject instagramButton;

    private Spine.Slot bodySlot;
    private Spine.Slot mouthSlot;

    void Awake()
    {

    }

    public IEnumerator SetSkinUnlockScreen(SkinController unlockedSkin)
    {
        unlockedSkinBackgroundImage.sprite = unlockedSkin.background.sprite;
        unlockedSkinNameText.text = unlockedSkin.nameText.text;
        unlockedSkinNameText.color = unlockedSkin.nameText.color;
        // The SkeletonGraphic may not have built its skeleton yet, so the coroutine yields until
        // it exists.
        yield return new WaitWhile(() => unlockedHammerAnimation.Skeleton == null);
        unlockedHammerAnimation.Skeleton.SetSkin(unlockedSkin.hammerSkinName);
        // Resetting to the setup pose makes the new skin's attachments show immediately.
        unlockedHammerAnimation.Skeleton.SetToSetupPose();
        yield return new WaitWhile(() => unlockedSkinAnimation.Skeleton == null);
        unlockedSkinAnimation.Skeleton.SetSkin(unlockedSkin.bodySkinName);
        unlockedSkinAnimation.Skeleton.SetToSetupPose();
        bodySlot = unlockedSkinAnimation.Skeleton.FindSlot("body");
        mouthSlot = unlockedSkinAnimation.Skeleton.FindSlot("attack_mouth_f0");
        // The slots are looked up by name after the skin is set, so the tints apply to the current
        // skeleton.
        bodySlot.SetColor(unlockedSkin.skinColor);
        mouthSlot.SetColor(unlockedSkin.mouthColor);

        // Only these two body skins recolor the hammer; other skins show it untinted.
        if (unlockedSkin.bodySkinName == "cowboy" || unlockedSkin.bodySkinName == "pirate")
            unlockedHammerAnimation.color = unlockedSkin.hammerColor;
        else
            unlockedHammerAnimation.color = Color.white;

        yield return null;
    }

    public void ResetSkinUnlockScreen()
    {
        unlockedSkinBackgroundImage.sprite = null;
        unlockedSkinNameText.text = string.Empty;
        unlockedSkinNameText.color = Color.white;
        // This reset uses the skeletons directly, so it expects both to have been built already.
        unlockedHammerAnimation.Skeleton.SetSkin("default");
        unlockedHammerAnimation.Skeleton.SetToSetupPose();
        unlockedSkinAnimation.Skeleton.SetSkin("default");
        unlockedSkinAnimation.Skeleton.SetToSetupPose();
    }
}
