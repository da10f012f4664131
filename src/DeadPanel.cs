/*
 * Fills the game-over panel and sets its buttons, all from SaveManager's saved state. The panel
 * shows the last and best kill count, score, survival time and max combo. It shows exactly one of
 * four social buttons, picked by a stored id or at random. It can switch to a web layout and
 * colours a Spine preview of the equipped skin. SetForNonMobile points the score Text fields at
 * their web labels, so it must run before WriteLastScores and WriteBestScores for them to fill the
 * web layout. SetSkinButtonAnimation is an iterator and does nothing unless started as a
 * coroutine.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Spine;

public class DeadPanel : Panel {
    public GameObject defaultPlayButton;
    public GameObject rateButton;
    public GameObject shareGameButton;
    public GameObject facebookLikeButton;
    public GameObject twitterLikeButton;
    public GameObject youtubeButton;
    public GameObject instagramButton;
    public GameObject socialLeaderboardButton;
    public GameObject settingsButton;

    public GameObject crossPromotionPanel;
    public GameObject skinsButtonNewIcon;
    public GameObject matchResults;
    public GameObject matchResultsWeb;
    public GameObject deadPanelTitle;

    public Text lastKillText;
    public Text lastPlayerScoreText;
    public Text lastSurviveTimeText;
    public Text lastMaxComboText;
    public Text bestKillText;
    public Text bestPlayerScoreText;
    public Text bestSurviveTimeText;
    public Text bestMaxComboText;

    public Text lastKillTextWeb;
    public Text lastPlayerScoreTextWeb;
    public Text lastSurviveTimeTextWeb;
    public Text lastMaxComboTextWeb;
    public Text bestKillTextWeb;
    public Text bestPlayerScoreTextWeb;
    public Text bestSurviveTimeTextWeb;
    public Text bestMaxComboTextWeb;

    public SkeletonGraphic skinButtonAnimation;

    /// <summary>
    /// Reused between calls to ShowRandomLockedSocialButton; it holds the ids of the social buttons
    /// whose save flag is still false.
    /// </summary>
    private List<int> lockedSocialIds;
    /// <summary>
    /// The ids 0 to 3 map to the four buttons in ShowSocialButtonWithId. totalSocialCount is the
    /// exclusive upper bound given to Random.Range, so a fifth button needs a new id, a new branch
    /// and a higher count.
    /// </summary>
    private int facebookId = 0;
    private int twitterId = 1;
    private int youtubeId = 2;
    private int instagramId = 3;
    private int totalSocialCount = 4;

    private Slot bodySlot;
    private Slot mouthSlot;


    /// <summary>
    /// Shows the button whose id is stored in the save state; an id outside 0 to 3 falls back to
    /// the Facebook button.
    /// </summary>
    public void CheckSocialButtons() {
        ShowSocialButtonWithId(SaveManager.Instance.state.socialButtonNextId);
    }

    /// <summary>
    /// Picks uniformly among the buttons not yet liked or followed. For example, if only Twitter
    /// and Instagram are unfollowed the list is [1, 3], Range(0, 2) returns 0 or 1, and id 1 or 3
    /// is shown. When every flag is set, any of the four may show.
    /// </summary>
    public void ShowRandomLockedSocialButton() {
        // Allocated once on first use and cleared afterwards, so repeated calls reuse the same
        // list.
        if (lockedSocialIds == null) {
            lockedSocialIds = new List<int>(totalSocialCount);
        } else {
            lockedSocialIds.Clear();
        }

        if (!SaveManager.Instance.state.facebookLiked) {
            lockedSocialIds.Add(facebookId);
        }
        if (!SaveManager.Instance.state.twitterFollowed) {
            lockedSocialIds.Add(twitterId);
        }
        if (!SaveManager.Instance.state.youtubeSubscribed) {
            lockedSocialIds.Add(youtubeId);
        }
        if (!SaveManager.Instance.state.instagramFollowed) {
            lockedSocialIds.Add(instagramId);
        }

        if (lockedSocialIds.Count > 0) {
            ShowSocialButtonWithId(lockedSocialIds[UnityEngine.Random.Range(0, lockedSocialIds.Count)]);
        } else {
            ShowRandomSocialButton();
        }
    }

    public void ShowRandomSocialButton() {
        // The int overload of Random.Range excludes its maximum, so this yields 0, 1, 2 or 3.
        ShowSocialButtonWithId(UnityEngine.Random.Range(0, totalSocialCount));
    }

    public void ShowSocialButtonWithId(int id) {
        if (id == facebookId) {
            SwitchToFacebookButton();
        } else if (id == twitterId) {
            SwitchToTwitterButton();
        } else if (id == youtubeId) {
            SwitchToYoutubeButton();
        } else if (id == instagramId) {
            SwitchToInstagramButton();
        } else {
            SwitchToFacebookButton();
        }
    }


    public void EnableDefaultPlayButton() {
        defaultPlayButton.SetActive(true);
    }

    public void EnableRateButton() {
        rateButton.SetActive(true);
    }

    public void DisableRateButton() {
        rateButton.SetActive(false);
    }

    public void EnableShareButton() {
        shareGameButton.SetActive(true);
    }

    public void DisableShareButton() {
        shareGameButton.SetActive(false);
    }

    /// <summary>
    /// Each Switch method turns on exactly one of the four social buttons and hides the other
    /// three.
    /// </summary>
    public void SwitchToFacebookButton() {
        facebookLikeButton.SetActive(true);
        twitterLikeButton.SetActive(false);
        youtubeButton.SetActive(false);
        instagramButton.SetActive(false);
    }

    public void SwitchToTwitterButton() {
        facebookLikeButton.SetActive(false);
        twitterLikeButton.SetActive(true);
        youtubeButton.SetActive(false);
        instagramButton.SetActive(false);
    }

    public void SwitchToYoutubeButton() {
        facebookLikeButton.SetActive(false);
        twitterLikeButton.SetActive(false);
        youtubeButton.SetActive(true);
        instagramButton.SetActive(false);
    }

    public void SwitchToInstagramButton() {
        facebookLikeButton.SetActive(false);
        twitterLikeButton.SetActive(false);
        youtubeButton.SetActive(false);
        instagramButton.SetActive(true);
    }


    /// <summary>
    /// One-way switch to the web layout. The mobile Text references are overwritten with the web
    /// ones and nothing here restores them, so later score writes go only to the web labels.
    /// </summary>
    public void SetForNonMobile() {
        matchResults.SetActive(false);
        matchResultsWeb.SetActive(true);

        facebookLikeButton.SetActive(false);
        twitterLikeButton.SetActive(false);
        youtubeButton.SetActive(false);
        crossPromotionPanel.SetActive(false);
        deadPanelTitle.SetActive(false);

        DisableRateButton();
        DisableShareButton();

        lastKillText = lastKillTextWeb;
        lastPlayerScoreText = lastPlayerScoreTextWeb;
        lastSurviveTimeText = lastSurviveTimeTextWeb;
        lastMaxComboText = lastMaxComboTextWeb;
        bestKillText = bestKillTextWeb;
        bestPlayerScoreText = bestPlayerScoreTextWeb;
        bestSurviveTimeText = bestSurviveTimeTextWeb;
        bestMaxComboText = bestMaxComboTextWeb;
    }

    public void SetNewIconOnSkinsButton() {
        // The new-skins marker shows until its preference is set to a nonzero value; a missing
        // key reads as 0.
        if (PlayerPrefs.GetInt(GameManager.SKINS_NEW_ICON_PREF_ID) == 0) {
            skinsButtonNewIcon.SetActive(true);
        } else {
            skinsButtonNewIcon.SetActive(false);
        }
    }


    /// <summary>
    /// Concatenating with string.Empty turns the numbers into text. Survival time gets an "s"
    /// suffix and the combo an "x" prefix, so a combo of 5 shows as "x5".
    /// </summary>
    public void WriteLastScores() {
        lastKillText.text = string.Empty + SaveManager.Instance.state.lastKill;
        lastPlayerScoreText.text = string.Empty + SaveManager.Instance.state.lastScore;
        lastSurviveTimeText.text = string.Empty + SaveManager.Instance.state.lastSurviveTime + "s";
        lastMaxComboText.text = "x" + SaveManager.Instance.state.lastMaxCombo;
    }

    public void WriteBestScores() {
        bestKillText.text = string.Empty + SaveManager.Instance.state.bestKill;
        bestPlayerScoreText.text = string.Empty + SaveManager.Instance.state.bestScore;
        bestSurviveTimeText.text = string.Empty + SaveManager.Instance.state.bestSurviveTime + "s";
        bestMaxComboText.text = "x" + SaveManager.Instance.state.bestMaxCombo;
    }

    /// <summary>
    /// Polls every frame until the SkeletonGraphic has built its Skeleton, because the slots and
    /// the skin can only be found on it after that.
    /// </summary>
    public IEnumerator SetSkinButtonAnimation() {
        yield return new WaitWhile(() => skinButtonAnimation.Skeleton == null);


        bodySlot = skinButtonAnimation.Skeleton.FindSlot("body");
        mouthSlot = skinButtonAnimation.Skeleton.FindSlot("attack_mouth_f0");
        skinButtonAnimation.Skeleton.SetSkin(SaveManager.Instance.state.equippedSkinName);
        // SetToSetupPose resets slots to their setup state, slot colours included, so the colours
        // below must be set after it or they would be lost.
        skinButtonAnimation.Skeleton.SetToSetupPose();
        // The default skin takes its body and mouth colours from GameManager's palettes at index
        // defaultSkinColorId. Any other skin takes them from the first skinsList entry whose
        // bodySkinName matches the equipped skin name.
        if (SaveManager.Instance.state.equippedSkinName == "defaultSkin") {
            bodySlot.SetColor(GameManager.Instance.humanColorList[SaveManager.Instance.state.defaultSkinColorId]);
            mouthSlot.SetColor(GameManager.Instance.mouthColorList[SaveManager.Instance.state.defaultSkinColorId]);
        } else {
            bodySlot.SetColor(GameManager.Instance.skinsList.Find((x) => x.bodySkinName == SaveManager.Instance.state.equippedSkinName).skinColor);
            mouthSlot.SetColor(GameManager.Instance.skinsList.Find((x) => x.bodySkinName == SaveManager.Instance.state.equippedSkinName).mouthColor);
        }
    }
}
