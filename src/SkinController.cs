/*
 * Drives one skin card in a skin-selection screen: it reads whether the skin is locked from the
 * saved skin statuses, tints a Spine body, mouth and hammer, and shows one of three layouts
 * (locked, equipped or available). Awake settles the lock state before OnEnable starts the
 * InitializeSkin coroutine, which waits for the skeletons to exist before touching slots or
 * animations. equipSkin saves the choice and then asks every other card in GameManager's skin list
 * to unequip, so only one card shows as equipped. Locked cards show either one action button or a
 * kill-progress counter, and unlockSkin persists the unlock and equips straight away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class SkinController : MonoBehaviour
{
    /// <summary>
    /// A default skin is forced unlocked in both Awake and InitializeSkin, and it takes its colours
    /// from a saved colour index rather than the colour fields below.
    /// </summary>
    public bool isDefaultSkin = false;

    public bool isLocked = false;

    public bool isLikeFacebookSkin = false;
    public bool isFollowTwitterSkin = false;
    public bool isYoutubeSkin = false;
    public bool isInstagramSkin = false;
    public bool isWatchAdSkin = false;

    public string bodySkinName;
    public string hammerSkinName;
    public string header;

    public GameObject lockedPanel;
    public GameObject lockedPanelWeb;
    public GameObject equipButton;
    public GameObject equippedArea;
    public GameObject equippedTextImage;
    public GameObject progressPanel;
    public GameObject facebookButton;
    public GameObject twitterButton;
    public GameObject youtubeButton;
    public GameObject instagramButton;
    public GameObject adWatchButton;
    public GameObject chooseColorPanel;
    public GameObject hammer;
    public GameObject body;

    public Image background;
    public Text progressText;
    public Text nameText;
    public SkeletonGraphic bodyAnimation;

    /// <summary>
    /// Only killProgressCount is read here: when it is non-zero, SetButtons shows the saved total
    /// kill count against it.
    /// </summary>
    public int killProgressCount;
    public int scoreCount;
    public int oneGameKillCount;
    public int surviveTime;
    public int adWatchCount;
    public int maxComboCount;

    /// <summary>
    /// skinColor, mouthColor and hammerColor tint non-default skins. hammerColor is applied only
    /// for the "cowboy" and "pirate" skins.
    /// </summary>
    public Color skinColor;
    public Color mouthColor;
    public Color hammerColor;
    public Color skillBarColor;
    public Color skillIconColor;

    private Slot bodySlot;
    private Slot mouthSlot;
    private SkeletonGraphic hammerAnimation;

    /// <summary>
    /// Stays null when no saved status matched bodySkinName in Awake.
    /// </summary>
    SaveState.SkinStatus skinStatus;

    /// <summary>
    /// Applied to the card's RectTransform when it shows as equipped; every other layout resets the
    /// scale to one.
    /// </summary>
    private Vector3 selectedScale = new Vector3(1.1f, 1.1f, 1);
    private Color lowAlpha = new Color(1, 1, 1, 0.5f);

    private GameObject _currentLockedPanel;

    /// <summary>
    /// Falls back to lockedPanel whenever no panel has been cached, so the cache is only ever
    /// lockedPanel here.
    /// </summary>
    private GameObject CurrentLockedPanel
    {
        get
        {
            if (_currentLockedPanel == null)
            {
                _currentLockedPanel = lockedPanel;
            }
            return _currentLockedPanel;
        }
    }

    void Awake()
    {
        hammerAnimation = hammer.GetComponent<SkeletonGraphic>();

        if (isDefaultSkin) isLocked = false;
        else
        {
            // Statuses are matched by bodySkinName, so two cards with the same name share one
            // saved lock state.
            skinStatus = SaveManager.Instance.state.skinsStatus.Find(x => x.name == bodySkinName);

            if (skinStatus == null)
            {
                // For a new entry isLocked keeps its Inspector value until the next Awake reads
                // the saved status.
                SaveManager.Instance.AddSkinStatus(bodySkinName);
            }
            else
            {
                isLocked = skinStatus.isLocked;
            }
        }

    }

    void OnEnable()
    {
        // Runs on every enable, so reopening the screen rebuilds the layout from the current saved
        // state.
        StartCoroutine(InitializeSkin());
    }

    public IEnumerator InitializeSkin()
    {
        // FindSlot and SetColor below need a built skeleton; this waits frame by frame until the
        // Spine graphic has one.
        yield return new WaitWhile(() => bodyAnimation.Skeleton == null);

        bodySlot = bodyAnimation.Skeleton.FindSlot("body");
        mouthSlot = bodyAnimation.Skeleton.FindSlot("attack_mouth_f0");

        if (isDefaultSkin)
        {
            isLocked = false;

            // The same saved index picks entries from humanColorList and mouthColorList, so both
            // lists must have an entry at that index. The hammer reuses the body colour.
            bodySlot.SetColor(GameManager.Instance.humanColorList[SaveManager.Instance.state.defaultSkinColorId]);
            mouthSlot.SetColor(GameManager.Instance.mouthColorList[SaveManager.Instance.state.defaultSkinColorId]);
            hammerAnimation.color = GameManager.Instance.humanColorList[SaveManager.Instance.state.defaultSkinColorId];
        }
        else
        {
            bodySlot.SetColor(skinColor);
            mouthSlot.SetColor(mouthColor);

            if (bodySkinName == "cowboy" || bodySkinName == "pirate")
            {
                // Only these two skins wait for the hammer skeleton before being tinted, so other
                // non-default hammers keep their current colour.
                yield return new WaitWhile(() => hammerAnimation.Skeleton == null);
                hammerAnimation.color = hammerColor;
            }
        }




        // Layout precedence: locked wins over equipped, so a locked skin whose name matches
        // equippedSkinName still shows as locked.
        if (isLocked)
        {
            CurrentLockedPanel.SetActive(true);
            progressPanel.SetActive(true);
            equipButton.SetActive(false);
            equippedArea.SetActive(false);
            equippedTextImage.SetActive(false);

            SetButtons();

            body.SetActive(false);
            hammer.SetActive(false);
            gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }
        else if (bodySkinName == SaveManager.Instance.state.equippedSkinName)
        {
            CurrentLockedPanel.SetActive(false);
            equipButton.SetActive(false);

            if (isDefaultSkin) chooseColorPanel.SetActive(true);

            equippedArea.SetActive(true);
            equippedTextImage.SetActive(true);

            // The animation state can appear later than the skeleton, so it is awaited separately
            // before "run" is set.
            yield return new WaitWhile(() => bodyAnimation.AnimationState == null);
            bodyAnimation.AnimationState.SetAnimation(0, "run", true);
            body.SetActive(true);
            hammer.SetActive(true);
            gameObject.GetComponent<RectTransform>().localScale = selectedScale;
        }
        else
        {
            CurrentLockedPanel.SetActive(false);
            equipButton.SetActive(true);

            if (isDefaultSkin) chooseColorPanel.SetActive(false);

            equippedArea.SetActive(false);
            equippedTextImage.SetActive(false);

            yield return new WaitWhile(() => bodyAnimation.AnimationState == null);
            bodyAnimation.AnimationState.SetAnimation(0, "idle", true);
            body.SetActive(true);
            hammer.SetActive(true);
            gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }
    }
    /// <summary>
    /// Can be called directly from the card's button or through unlockSkin.
    /// </summary>
    public void equipSkin()
    {
        CurrentLockedPanel.SetActive(false);
        equipButton.SetActive(false);

        if (isDefaultSkin) chooseColorPanel.SetActive(true);

        equippedArea.SetActive(true);
        equippedTextImage.SetActive(true);

        if (bodyAnimation.AnimationState != null)
        {
            bodyAnimation.AnimationState.SetAnimation(0, "run", true);
        }

        gameObject.GetComponent<RectTransform>().localScale = selectedScale;

        // Must run before the loop: the loop compares each card to the saved name, so saving first
        // keeps this card from unequipping itself. With equipped name "pirate", every card whose
        // bodySkinName is not "pirate" gets unEquipSkin.
        SaveManager.Instance.SetEquippedSkinName(bodySkinName);

        for (int i = 0; i < GameManager.Instance.skinsList.Count; i++)
        {
            if (GameManager.Instance.skinsList[i].bodySkinName != SaveManager.Instance.state.equippedSkinName)
                GameManager.Instance.skinsList[i].unEquipSkin();
        }
    }

    /// <summary>
    /// Also called on cards that may be disabled or not yet initialised, hence the null check on
    /// AnimationState instead of waiting for it.
    /// </summary>
    public void unEquipSkin()
    {
        if (!isLocked)
        {

            CurrentLockedPanel.SetActive(false);
            equipButton.SetActive(true);

            if (bodyAnimation.AnimationState != null)
            {
                bodyAnimation.AnimationState.SetAnimation(0, "idle", true);
            }

            if (isDefaultSkin) chooseColorPanel.SetActive(false);

            equippedArea.SetActive(false);
            equippedTextImage.SetActive(false);

            gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }
        else
        {
            // A locked card is returned to the locked layout and its buttons are refreshed. body
            // and hammer are not hidden here, unlike the locked layout in InitializeSkin.
            CurrentLockedPanel.SetActive(true);
            progressPanel.SetActive(true);
            equipButton.SetActive(false);

            if (isDefaultSkin) chooseColorPanel.SetActive(false);

            equippedArea.SetActive(false);
            equippedTextImage.SetActive(false);

            gameObject.GetComponent<RectTransform>().localScale = Vector3.one;

            SetButtons();

        }
    }

    /// <summary>
    /// Chooses what a locked card offers. If any action flag is set, the progress panel is hidden
    /// and exactly one button is shown. Checks run in this order: Facebook, Twitter, YouTube,
    /// Instagram, then watch-ad, so the first flag set wins.
    /// </summary>
    private void SetButtons()
    {
        if (isLikeFacebookSkin || isFollowTwitterSkin || isYoutubeSkin || isWatchAdSkin || isInstagramSkin)
        {
            progressPanel.SetActive(false);

            if (isLikeFacebookSkin)
            {
                twitterButton.SetActive(false);
                facebookButton.SetActive(true);
                youtubeButton.SetActive(false);
                adWatchButton.SetActive(false);

                instagramButton.SetActive(false);
            }
            else if (isFollowTwitterSkin)
            {
                facebookButton.SetActive(false);
                twitterButton.SetActive(true);
                youtubeButton.SetActive(false);
                adWatchButton.SetActive(false);

                instagramButton.SetActive(false);
            }
            else if (isYoutubeSkin)
            {
                facebookButton.SetActive(false);
                twitterButton.SetActive(false);
                youtubeButton.SetActive(true);
                adWatchButton.SetActive(false);

                instagramButton.SetActive(false);
            }

            else if (isInstagramSkin)
            {
                facebookButton.SetActive(false);
                twitterButton.SetActive(false);
                youtubeButton.SetActive(false);
                adWatchButton.SetActive(false);

                instagramButton.SetActive(true);
            }

            else if (isWatchAdSkin)
            {
                facebookButton.SetActive(false);
                twitterButton.SetActive(false);
                youtubeButton.SetActive(false);
                adWatchButton.SetActive(true);

                instagramButton.SetActive(false);
            }
        }
        else
        {
            // With no action flag, every button is hidden and the progress panel is shown.
            facebookButton.SetActive(false);
            twitterButton.SetActive(false);
            youtubeButton.SetActive(false);
            adWatchButton.SetActive(false);

            instagramButton.SetActive(false);

            progressPanel.SetActive(true);
        }

        if (killProgressCount != 0)
        {
            // Shows the saved total against the target, e.g. 12 kills with a target of 50 reads
            // "12/50". This runs in both branches above, so the counter can appear next to an
            // action button.
            progressText.text = SaveManager.Instance.state.totalKillCount + "/" + killProgressCount;
            progressText.gameObject.SetActive(true);
        }
        else
        {
            progressText.gameObject.SetActive(false);
        }
    }

    public void unlockSkin()
    {
        // Saves the skin's status with false before updating the in-memory flag, so the skin opens
        // unlocked on later loads.
        SaveManager.Instance.SetSkinStatus(bodySkinName, false);

        isLocked = false;

        body.SetActive(true);
        hammer.SetActive(true);

        // Unlocking also equips at once, which unequips every other card.
        equipSkin();
    }

    /// <summary>
    /// Calls the GameManager method for the first action flag set, always with argument 0.
    /// isWatchAdSkin has no branch here, so an ad-unlock card does nothing through this method.
    /// </summary>
    public void doSkinAction()
    {
        if (isLikeFacebookSkin)
        {
            GameManager.Instance.LikeFacebook(0);
        }
        else if (isFollowTwitterSkin)
        {
            GameManager.Instance.FollowTwitter(0);
        }
        else if (isYoutubeSkin)
        {
            GameManager.Instance.SubscribeToYoutube(0);
        }
        else if (isInstagramSkin)
        {
            GameManager.Instance.FollowInstagram(0);
        }
    }

    /// <summary>
    /// Makes the same calls in the same order as doSkinAction.
    /// </summary>
    public void doSkinActionWeb()
    {
        if (isLikeFacebookSkin)
        {
            GameManager.Instance.LikeFacebook(0);
        }
        else if (isFollowTwitterSkin)
        {
            GameManager.Instance.FollowTwitter(0);
        }
        else if (isYoutubeSkin)
        {
            GameManager.Instance.SubscribeToYoutube(0);
        }
        else if (isInstagramSkin)
        {
            GameManager.Instance.FollowInstagram(0);
        }
    }
}
