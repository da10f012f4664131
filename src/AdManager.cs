using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using FyberPlugin;
using Facebook.Unity;
using DalraVo;

public class AdManager : MonoBehaviour
{
    private static AdManager instance;
    public static AdManager Instance
    {
        get { return instance; }
    }

    public enum RewardedVideoResult
    {
        NONE,
        CLOSE_FINISHED,
        CLOSE_ABORTED,
        ERROR
    }

    private enum AdRequestResult
    {
        NONE,
        NO_FILL,
        FILLED,
        ERROR
    }

    private enum AdAnalyticEvents
    {
        AD_INT_REQ,
        AD_INT_SHOW,
        AD_INT_TIMEOUT,
        AD_REW_REQ,
        AD_REW_SHOW,
        AD_REW_TIMEOUT,
        AD_BANNER_REQ,
        AD_BANNER_SHOW
    }

    #region protected-SerializeField
    [SerializeField]
    private float interstitialWaitTimeAndroid;
    [SerializeField]
    private float interstitialWaitTimeIOS;

    private float interstitialWaitTime;

    [SerializeField]
    private float interstitialMinPlayTimeAndroid;

    [SerializeField]
    private float interstitialMinPlayTimeIOS;

    private float interstitialMinPlayTime;

    [SerializeField]
    private float[] interstitialAdWaitIntervals;

    [SerializeField]
    private float[] rewardedAdWaitIntervals;

    [SerializeField]
    private int[] rewardedAdShowGaps;

    private float interstitialCountDownStart;

    [SerializeField]
    private float showBannerWaitTime;
    #endregion

    #region private
    private bool isShowingBanner;
    #endregion

    private const string SECURITY_TOKEN = "YOUR_FYBER_SECURITY_TOKEN";
    private const string APP_ID = "YOUR_FYBER_APP_ID";

    /// <summary>
    /// Seconds of real time a loaded interstitial is kept before it is dropped and reloaded.
    /// </summary>
    private float INT_AD_TIMEOUT_SEC = 240f;
    private float REW_AD_TIMEOUT_SEC = 255f;

    private AdRequestResult interstitialAdRequestResult;
    private InterstitialAdRequestCallback interstitialAdRequestCallback;
    private InterstitialAdCallback interstitialAdCallback;
    private Coroutine waitUntilInterstitialAdTimeOut;
    private Coroutine requestInterstitialAdRoutine;
    private bool interstitialRequesting;

    private AdRequestResult rewardedAdRequestResult;
    private RewardedVideoAdRequestCallback rewardedAdRequestCallback;
    private RewardedVideoAdCallback rewardedAdCallback;
    private Coroutine waitUntilRewardedAdTimeOut;
    private Coroutine requestRewardedAdRoutine;
    private bool rewardedAdRequesting;

    private BannerAdRequestCallback bannerAdRequestCallback;
    private Coroutine waitForBannerRoutine;

    private bool gamePlaying;

    private int countDownForIncentivizedAd;
    private int watchAdClickCount;

    public enum IncentivizedAdType { None, BiggerBase, DoubleCoin, FreeCoins }

    public delegate void InterstitialAdResultAction(string placementId, AdStatus status);
    public static event InterstitialAdResultAction OnInterstitialAdResult;

    public delegate void RewardedAdResultAction(string placementId, AdStatus status, RewardedVideoResult result);
    public static event RewardedAdResultAction OnRewardedAdResult;

    public delegate void RewardedAdRemoveAction();
    public static event RewardedAdRemoveAction OnRewardedAdRemoved;

    public delegate void BannerAction();
    public static event BannerAction OnBannerShow;

    private WaitForSeconds WAIT_AD_TIME_OUT = new WaitForSeconds(300f);

    private WaitForSeconds wfs1sec = new WaitForSeconds(1f);

    public float InterstitialWaitTime
    {
        get { return interstitialWaitTime; }
    }

    public float InterstitialMinPlayTime
    {
        get { return interstitialMinPlayTime; }
    }

    public bool IsShowingBanner
    {
        get { return isShowingBanner; }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }

        interstitialRequesting = false;

        interstitialAdRequestCallback = new InterstitialAdRequestCallback(HandleInterstitialRequestResult);
        interstitialAdCallback = new InterstitialAdCallback(HandleInterstitialAdResultCallback);

        rewardedAdRequesting = false;

        rewardedAdRequestCallback = new RewardedVideoAdRequestCallback(HandleRewardedRequestResult);
        rewardedAdCallback = new RewardedVideoAdCallback(HandleRewardedAdResultCallback);

        bannerAdRequestCallback = new BannerAdRequestCallback(HandleBannerRequestResult);

#if UNITY_IOS
        interstitialWaitTime = interstitialWaitTimeIOS;
        interstitialMinPlayTime = interstitialMinPlayTimeIOS;
#else
        interstitialWaitTime = interstitialWaitTimeAndroid;
        interstitialMinPlayTime = interstitialMinPlayTimeAndroid;
#endif
    }

    void Start()
    {
        Fyber.With(APP_ID).WithSecurityToken(SECURITY_TOKEN).Start().NotifyUserOnReward(false).NotifyUserOnCompletion(false);
        FyberLogger.EnableLogging(false);
        
        interstitialCountDownStart = Time.unscaledTime;
        requestInterstitialAdRoutine = StartCoroutine(RequestInterstitialAdRoutine());

        // Picks the number of game starts to wait before a rewarded ad may be requested. Gaps past
        // the end of the array reuse the last entry, e.g. gaps {3,5} give 3, then 5, 5, 5. An
        // empty array throws here.
        countDownForIncentivizedAd = watchAdClickCount < rewardedAdShowGaps.Length ? rewardedAdShowGaps[watchAdClickCount] : rewardedAdShowGaps[rewardedAdShowGaps.Length - 1];
        watchAdClickCount++;
    }

    void OnEnable()
    {
        FyberCallback.NativeError += HandleNativeExceptionReceivedFromSDK;
        GameManager.OnGameStart += GameManager_OnGameStart;
        GameManager.OnGameEnd += GameManager_OnGameEnd;
        Utils.OnSessionCountChanged += Utils_OnSessionCountChanged;
    }

    void OnDisable()
    {
        FyberCallback.NativeError -= HandleNativeExceptionReceivedFromSDK;
        GameManager.OnGameStart -= GameManager_OnGameStart;
        GameManager.OnGameEnd -= GameManager_OnGameEnd;
        Utils.OnSessionCountChanged -= Utils_OnSessionCountChanged;
    }

    private void Utils_OnSessionCountChanged()
    {
        Restart();
    }

    /// <summary>
    /// Runs when the session count changes. StopAllCoroutines also halts any pending banner wait
    /// and timeout coroutines, so every handle and requesting flag is reset by hand afterwards; a
    /// stale true flag would block later request loops.
    /// </summary>
    private void Restart()
    {
        //destroy all
        StopAllCoroutines();

        //RewardedVideoAds
        countDownForIncentivizedAd = 0;
        // Resets the rewarded gap index so the gap sequence starts again from
        // rewardedAdShowGaps[0] below.
        watchAdClickCount = 0;
        waitUntilRewardedAdTimeOut = null;
        requestRewardedAdRoutine = null;
        rewardedAdRequesting = false;
        rewardedAdRequestResult = AdRequestResult.NONE;
        // Clears the cached rewarded ad and raises OnRewardedAdRemoved so listeners can drop any
        // watch-ad button.
        RemoveRewardedAd();

        //InterstitialAds
        waitUntilInterstitialAdTimeOut = null;
        requestInterstitialAdRoutine = null;
        interstitialRequesting = false;
        interstitialAdRequestResult = AdRequestResult.NONE;
        // Drops any loaded interstitial so CanShowInterstitialAd stays false until the new loop
        // fills one.
        interstitialAdRequestCallback.interstitialAd = null;

        //start
        //InterstitialAds
        interstitialCountDownStart = Time.unscaledTime;
        // Restarts interstitial loading at the first retry interval. The flag was cleared above,
        // so this start proceeds; the second start below overwrites the handle and only logs
        // "already requesting", because the flag is still true.
        requestInterstitialAdRoutine = StartCoroutine(RequestInterstitialAdRoutine(0));

        //RewardedVideoAds
        countDownForIncentivizedAd = watchAdClickCount < rewardedAdShowGaps.Length ? rewardedAdShowGaps[watchAdClickCount] : rewardedAdShowGaps[rewardedAdShowGaps.Length - 1];
        watchAdClickCount++;

        // This start finds interstitialRequesting already set by the one above, so it only logs
        // and ends. The handle stored here points at that short-lived coroutine, not at the
        // running request loop.
        requestInterstitialAdRoutine = StartCoroutine(RequestInterstitialAdRoutine());

        // Resets the interstitial wait again after both starts, so InterstitialWaitTime is counted
        // from the end of the restart.
        interstitialCountDownStart = Time.unscaledTime;
    }

    #region Callbacks
    private void HandleNativeExceptionReceivedFromSDK(string message)
    {
        Debug.Log("native exception : " + message);
    }

    void GameManager_OnGameStart()
    {
        // Counts down once per game start; it stops at zero, and CanShowRewardedAd needs exactly
        // zero.
        if(countDownForIncentivizedAd>0)
        {
            countDownForIncentivizedAd--;
        }

        // Starts loading a rewarded ad only when the gap has run out, no loop is already running
        // and no ad is cached, which avoids duplicate request loops.
        if(countDownForIncentivizedAd==0 && rewardedAdRequesting == false && rewardedAdRequestCallback.rewardedVideoAd == null)
        {
            requestRewardedAdRoutine = StartCoroutine(RequestRewardedAdRoutine());
        }

        gamePlaying = true;
        if (waitForBannerRoutine != null)
            StopCoroutine(waitForBannerRoutine);
        waitForBannerRoutine = StartCoroutine(WaitForShowingBanner());
    }

    void GameManager_OnGameEnd()
    {
        // Stops the rewarded load loop when a game ends, so rewarded ads are only requested during
        // play.
        if (requestRewardedAdRoutine != null)
        {
            StopCoroutine(requestRewardedAdRoutine);
            requestRewardedAdRoutine = null;
        }

        // Cleared by hand because the stopped coroutine never reaches the line that resets this
        // flag; if left true, later requests would be refused.
        rewardedAdRequesting = false;

        if (waitForBannerRoutine != null)
            StopCoroutine(waitForBannerRoutine);
        gamePlaying = false;
    }

    private void HandleInterstitialRequestResult(AdRequestResult result)
    {
        SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_INT_REQ.ToString(), result.ToString()));
        interstitialAdRequestResult = result;
    }

    private void HandleInterstitialAdResultCallback(string placementId, AdStatus status)
    {
        SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_INT_SHOW.ToString(), status.ToString()));
        if (OnInterstitialAdResult != null)
        {
            OnInterstitialAdResult(placementId, status);
        }
    }


    private void HandleBannerRequestResult(AdRequestResult result)
    {
        SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_BANNER_REQ.ToString(), result.ToString()));
        // Only filled banners are placed; no fill or error leaves the banner state as it was. The
        // banner is then shown or hidden according to the latest ShowBannerAd/HideBannerAd call.
        if (result == AdRequestResult.FILLED)
        {
            bannerAdRequestCallback.bannerAd.DisplayAtTop().Start();
            if (bannerAdRequestCallback.canShow == true)
            {
                ShowBannerAd();
                if (OnBannerShow != null)
                {
                    OnBannerShow();
                }
            }
            else
            {
                HideBannerAd();
            }
        }
    }

    private void HandleRewardedRequestResult(AdRequestResult result)
    {
        SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_REW_REQ.ToString(), result.ToString()));
        rewardedAdRequestResult = result;

        // On no fill or error, drops any cached ad and notifies listeners, so a watch-ad button is
        // not left pointing at nothing.
        if (result != AdRequestResult.FILLED)
        {
            RemoveRewardedAd();
        }
    }

    private void HandleRewardedAdResultCallback(string placementId, AdStatus status, RewardedVideoResult result)
    {
        SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_REW_SHOW.ToString(), result.ToString()));
        if (OnRewardedAdResult != null)
        {
            OnRewardedAdResult(placementId, status, result);
        }
    }
    #endregion

    #region OutOfShow
    public bool CanShowRewardedAd()
    {
        return (countDownForIncentivizedAd == 0 && IsRewardedAdLoaded());
    }

    public bool IsRewardedAdLoaded()
    {
        return (rewardedAdRequestCallback.rewardedVideoAd != null);
    }

    public void RequestRewardedAd(string placementId = null)
    {
        rewardedAdRequestResult = AdRequestResult.NONE;

        if (String.IsNullOrEmpty(placementId))
        {
            RewardedVideoRequester.Create().WithCallback(rewardedAdRequestCallback).Request();
        }
        else
        {
            RewardedVideoRequester.Create().WithCallback(rewardedAdRequestCallback).WithPlacementId(placementId).Request();
        }
    }

    public void ShowRewardedAd()
    {
        if (IsRewardedAdLoaded() == true)
        {
            rewardedAdRequestCallback.rewardedVideoAd.WithCallback(rewardedAdCallback).Start();
            // Cleared right after Start so the same ad object cannot be shown twice and
            // IsRewardedAdLoaded turns false.
            rewardedAdRequestCallback.rewardedVideoAd = null;

            // After showing, sets the next gap and advances the index, so the next rewarded ad
            // needs that many further game starts.
            countDownForIncentivizedAd = watchAdClickCount < rewardedAdShowGaps.Length ? rewardedAdShowGaps[watchAdClickCount] : rewardedAdShowGaps[rewardedAdShowGaps.Length - 1];
            watchAdClickCount++;
            // Stops the expiry timer for the ad just shown, so it cannot trigger a reload or raise
            // a removal event later.
            if (waitUntilRewardedAdTimeOut != null)
            {
                StopCoroutine(waitUntilRewardedAdTimeOut);
                waitUntilRewardedAdTimeOut = null;
            }
        }
        else
        {
            Debug.Log("rewarded ad null");
        }       
    }

    /// <summary>
    /// Shows a loaded rewarded ad without using or advancing the gap countdown and without stopping
    /// the expiry timer.
    /// </summary>
    public void ShowOutOfFlowRewardedAd()
    {
        if (IsRewardedAdLoaded() == true)
        {
            rewardedAdRequestCallback.rewardedVideoAd.WithCallback(rewardedAdCallback).Start();
            rewardedAdRequestCallback.rewardedVideoAd = null;
        }
    }

    private void RemoveRewardedAd()
    {
        rewardedAdRequestCallback.rewardedVideoAd = null;
        if (OnRewardedAdRemoved != null)
        {
            OnRewardedAdRemoved();
        }
    }
    #endregion OutOfShow


    /// <summary>
    /// All three must hold: at least InterstitialWaitTime seconds of unscaled time since the
    /// countdown restarted, a play length of at least InterstitialMinPlayTime, and a loaded ad.
    /// </summary>
    public bool CanShowInterstitialAd(float playLength)
    {
        return ((Time.unscaledTime - interstitialCountDownStart) >= interstitialWaitTime && playLength >= interstitialMinPlayTime && IsInterstitialAdLoaded() == true);
    }

    public bool IsInterstitialAdLoaded()
    {
        return (interstitialAdRequestCallback.interstitialAd != null);
    }

    public void RequestInterstitialAd(string placementId = null)
    {
        interstitialAdRequestResult = AdRequestResult.NONE;

        if (String.IsNullOrEmpty(placementId))
        {
            InterstitialRequester.Create().WithCallback(interstitialAdRequestCallback).Request();
        }
        else
        {
            InterstitialRequester.Create().WithCallback(interstitialAdRequestCallback).WithPlacementId(placementId).Request();
        }
    }

    public void ShowInterstitialAd()
    {
        if (interstitialAdRequestCallback.interstitialAd != null)
        {
            interstitialAdRequestCallback.interstitialAd.WithCallback(interstitialAdCallback).Start();
            // Cleared after Start so the shown ad is never reused; IsInterstitialAdLoaded becomes
            // false until the next fill.
            interstitialAdRequestCallback.interstitialAd = null;
            if (waitUntilInterstitialAdTimeOut != null)
            {
                StopCoroutine(waitUntilInterstitialAdTimeOut);
                waitUntilInterstitialAdTimeOut = null;
            }

            // Reloading is deferred through WaitForInterstitialRequest, which waits 30 seconds
            // first.
            StartCoroutine(WaitForInterstitialRequest());//request new interstitial
        }
        else
        {
            Debug.Log("interstitialAd null");
        }       
    }

    /// <summary>
    /// Stops any running interstitial loop and clears its flag, waits 30 scaled seconds, then
    /// resets the show countdown and starts a new loop from the first interval.
    /// </summary>
    private IEnumerator WaitForInterstitialRequest()
    {
        // Cleared before the loop is stopped because a stopped coroutine never reaches its own
        // reset, which would leave later requests refused.
        interstitialRequesting = false;
        if(requestInterstitialAdRoutine != null)
        {
            StopCoroutine(requestInterstitialAdRoutine);
            requestInterstitialAdRoutine = null;
        }
        yield return new WaitForSeconds(30f);
        interstitialCountDownStart = Time.unscaledTime;
        requestInterstitialAdRoutine = StartCoroutine(RequestInterstitialAdRoutine(0));
    }

    public void RequestBannerAd()
    {
        BannerRequester.Create().WithNetworkSize(AdMobNetworkBannerSizes.BANNER).WithNetworkSize(FacebookNetworkBannerSizes.BANNER_50).WithCallback(bannerAdRequestCallback).Request();
    }

    /// <summary>
    /// Sets canShow first so that, when no banner is loaded, the banner requested here is shown as
    /// soon as it fills.
    /// </summary>
    public void ShowBannerAd()
    {
        bannerAdRequestCallback.canShow = true;

        if (bannerAdRequestCallback.bannerAd != null)
        {
            bannerAdRequestCallback.bannerAd.Show();
            isShowingBanner = true;
            if(OnBannerShow!=null)
            {
                OnBannerShow();
            }
            SendAnalyticEvent(string.Format("{0}_{1}", AdAnalyticEvents.AD_BANNER_SHOW.ToString(), AdStatus.OK.ToString()));
        }
        else
        {
            RequestBannerAd();
        }
    }

    /// <summary>
    /// Clears canShow so a banner that fills after this call is hidden, not shown.
    /// </summary>
    public void HideBannerAd()
    {
        isShowingBanner = false;
        bannerAdRequestCallback.canShow = false;

        if (bannerAdRequestCallback.bannerAd != null)
        {
            bannerAdRequestCallback.bannerAd.Hide();
        }
    }




    /// <summary>
    /// Loads interstitials until one fills. Each pass waits for a network connection, then waits
    /// the current interval, then requests. The index is clamped to the last interval, e.g.
    /// intervals {5,10,30} starting at 2 always wait 30 seconds. Only one loop runs at a time,
    /// guarded by interstitialRequesting.
    /// </summary>
    private IEnumerator RequestInterstitialAdRoutine(int intervalIndex = 0)
    {
        if (interstitialRequesting == false)
        {
            interstitialRequesting = true;

            int requestCount = 1;
            if (intervalIndex >= interstitialAdWaitIntervals.Length)
            {
                intervalIndex = interstitialAdWaitIntervals.Length - 1;
            }

            // Reset before the loop so the WaitUntil below does not see a result left over from an
            // earlier request.
            interstitialAdRequestResult = AdRequestResult.NONE;

            while (true)
            {
			    while (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return wfs1sec;
                }

                yield return new WaitForSeconds(interstitialAdWaitIntervals[intervalIndex]);

                // Drops any stale ad before each new request, so a no-fill or error leaves nothing
                // loaded.
                interstitialAdRequestCallback.interstitialAd = null;

                RequestInterstitialAd();
                requestCount++;

                intervalIndex++;

                if (intervalIndex >= interstitialAdWaitIntervals.Length)
                {
                    intervalIndex = interstitialAdWaitIntervals.Length - 1;
                }

                // Waits for the request callback. If the SDK never answers, this loop waits here
                // indefinitely.
                yield return new WaitUntil(() => interstitialAdRequestResult != AdRequestResult.NONE);

                if (interstitialAdRequestResult == AdRequestResult.FILLED)
                {
                    // A filled ad expires after INT_AD_TIMEOUT_SEC of real time, after which it is
                    // reloaded.
                    waitUntilInterstitialAdTimeOut = StartCoroutine(WaitUntilInterstitialAdTimeOut());
                    break;
                }
            }

            interstitialRequesting = false;
        }
        else
        {
            Debug.Log("Interstitial already requesting");
        }
    }

    private IEnumerator WaitUntilInterstitialAdTimeOut()
    {
        yield return new WaitForSecondsRealtime(INT_AD_TIMEOUT_SEC);

        SendAnalyticEvent(AdAnalyticEvents.AD_INT_TIMEOUT.ToString());
        // Drops the expired ad, then reloads from interval index 2, clamped if the array is
        // shorter, so it is replaced after a longer delay than the first load.
        interstitialAdRequestCallback.interstitialAd = null;
        requestInterstitialAdRoutine = StartCoroutine(RequestInterstitialAdRoutine(2));
    }

    private IEnumerator WaitForShowingBanner()
    {
        yield return new WaitForSeconds(showBannerWaitTime);
        bannerAdRequestCallback.canShow = true;
        ShowBannerAd();
    }

    /// <summary>
    /// Works like RequestInterstitialAdRoutine but for rewarded ads. It clears the cached ad first,
    /// so listeners receive OnRewardedAdRemoved while the new ad loads.
    /// </summary>
    private IEnumerator RequestRewardedAdRoutine(int intervalIndex = 0)
    {
        if (rewardedAdRequesting == false)
        {
            rewardedAdRequesting = true;

            int requestCount = 1;
            if (intervalIndex >= rewardedAdWaitIntervals.Length)
            {
                intervalIndex = rewardedAdWaitIntervals.Length - 1;
            }

            RemoveRewardedAd();

            rewardedAdRequestResult = AdRequestResult.NONE;
            while (true)
            {
			    while (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return wfs1sec;
                }

                yield return new WaitForSeconds(rewardedAdWaitIntervals[intervalIndex]);

                RequestRewardedAd();
                requestCount++;

                intervalIndex++;

                if (intervalIndex >= rewardedAdWaitIntervals.Length)
                {
                    intervalIndex = rewardedAdWaitIntervals.Length - 1;
                }

                

                // The result is reset to NONE inside RequestRewardedAd, so this waits for the
                // callback to this request alone.
                yield return new WaitUntil(() => rewardedAdRequestResult != AdRequestResult.NONE);

                if (rewardedAdRequestResult == AdRequestResult.FILLED)
                {
                    waitUntilRewardedAdTimeOut = StartCoroutine(WaitUntilRewardedAdTimeOut());
                    break;
                }

            }
            rewardedAdRequesting = false;
        }
        else
        {
            Debug.Log("Rewarded already requesting");
        }      
    }

    /// <summary>
    /// After REW_AD_TIMEOUT_SEC of real time, a cached rewarded ad is replaced during play;
    /// otherwise it is only dropped, and the next game start reloads it once the gap is zero.
    /// </summary>
    private IEnumerator WaitUntilRewardedAdTimeOut()
    {
        yield return new WaitForSecondsRealtime(REW_AD_TIMEOUT_SEC);

        if (gamePlaying == true)
        {
            requestRewardedAdRoutine = StartCoroutine(RequestRewardedAdRoutine());
        }
        else
        {
            RemoveRewardedAd();
        }
        SendAnalyticEvent(AdAnalyticEvents.AD_REW_TIMEOUT.ToString());
    }

    /// <summary>
    /// Each event goes to both the game's analytics and Facebook app events, with names such as
    /// AD_INT_REQ_FILLED.
    /// </summary>
    private void SendAnalyticEvent(string eventId)
    {
        AnalyticManager.SendEvent(eventId, true);
        FB.LogAppEvent(eventId, null, null);
    }

    /// <summary>
    /// Holds the most recently filled interstitial for AdManager. Only interstitial-format answers
    /// are accepted; errors of any kind clear the ad.
    /// </summary>
    private class InterstitialAdRequestCallback : RequestCallback
    {
        public Ad interstitialAd;
        private Action<AdRequestResult> callback;

        public InterstitialAdRequestCallback(Action<AdRequestResult> callback)
        {
            this.callback = callback;
        }

        public void OnAdAvailable(Ad ad)
        {
            if (ad.AdFormat == AdFormat.INTERSTITIAL)
            {
                interstitialAd = ad;
                SendCallback(AdRequestResult.FILLED);
            }
        }

        public void OnAdNotAvailable(AdFormat adFormat)
        {
            if (adFormat == AdFormat.INTERSTITIAL)
            {
                interstitialAd = null;
                SendCallback(AdRequestResult.NO_FILL);
            }
        }

        public void OnRequestError(RequestError error)
        {
            interstitialAd = null;
            SendCallback(AdRequestResult.ERROR);
        }

        private void SendCallback(AdRequestResult result)
        {
            if(callback!=null)
                callback(result);
        }
    }

    private class InterstitialAdCallback : AdCallback
    {
        private Ad interstitialAd;
        private Action<string, AdStatus> callback;

        public InterstitialAdCallback(Action<string, AdStatus> callback)
        {
            this.callback = callback;
        }

        public void OnAdStarted(Ad ad)
        {
            interstitialAd = ad;
        }

        public void OnAdFinished(AdResult result)
        {
            if (result.AdFormat == AdFormat.INTERSTITIAL)
            {
                // Uses the ad saved in OnAdStarted to report its placement; this relies on start
                // being reported before finish.
                SendCallback(interstitialAd.PlacementId, result.Status);
            }
        }

        private void SendCallback(string placementId, AdStatus status)
        {
            if(callback!=null)
                callback(placementId, status);
        }
    }

    private class RewardedVideoAdRequestCallback : RequestCallback
    {        
        public Ad rewardedVideoAd;
        private Action<AdRequestResult> callback;

        public RewardedVideoAdRequestCallback(Action<AdRequestResult> callback)
        {
            this.callback = callback;
        }

        public void OnAdAvailable(Ad ad)
        {
            if (ad.AdFormat == AdFormat.REWARDED_VIDEO)
            {
                rewardedVideoAd = ad;
                SendCallback(AdRequestResult.FILLED);
            }
        }

        public void OnAdNotAvailable(AdFormat adFormat)
        {
            if (adFormat == AdFormat.REWARDED_VIDEO)
            {
                SendCallback(AdRequestResult.NO_FILL);
            }
        }

        public void OnRequestError(RequestError error)
        {
            SendCallback(AdRequestResult.ERROR);
        }

        private void SendCallback(AdRequestResult result)
        {
            if(callback!=null)
                callback(result);
        }
    }

    private class RewardedVideoAdCallback : AdCallback
    {
        private Ad rewardedAd;
        private Action<string, AdStatus, RewardedVideoResult> callback;

        public RewardedVideoAdCallback(Action<string, AdStatus, RewardedVideoResult> callback)
        {
            this.callback = callback;
        }

        public void OnAdStarted(Ad ad)
        {
            rewardedAd = ad;
        }

        /// <summary>
        /// Maps the SDK close message onto RewardedVideoResult by comparing with the enum names.
        /// Unknown messages map to NONE, and any status other than OK maps to ERROR.
        /// </summary>
        public void OnAdFinished(AdResult result)
        {
            if (result.AdFormat == AdFormat.REWARDED_VIDEO)
            {
                if (result.Status == AdStatus.OK)
                {
                    if (result.Message.Equals(RewardedVideoResult.CLOSE_FINISHED.ToString()))
                    {
                        SendCallback(rewardedAd.PlacementId, result.Status, RewardedVideoResult.CLOSE_FINISHED);
                    }
                    else if (result.Message.Equals(RewardedVideoResult.CLOSE_ABORTED.ToString()))
                    {
                        SendCallback(rewardedAd.PlacementId, result.Status, RewardedVideoResult.CLOSE_ABORTED);
                    }
                    else if (result.Message.Equals(RewardedVideoResult.ERROR.ToString()))
                    {
                        SendCallback(rewardedAd.PlacementId, result.Status, RewardedVideoResult.ERROR);
                    }
                    else
                    {
                        SendCallback(rewardedAd.PlacementId, result.Status, RewardedVideoResult.NONE);
                    }
                }
                else
                {
                    SendCallback(rewardedAd.PlacementId, result.Status, RewardedVideoResult.ERROR);
                }
            }
        }

        private void SendCallback(string placementId, AdStatus status, RewardedVideoResult result)
        {
            if(callback!=null)
                callback(placementId, status, result);
        }
    }

    /// <summary>
    /// Keeps at most one banner: each new fill or banner no-fill destroys the previous banner
    /// first. canShow starts true, so a banner requested before any show or hide call is shown when
    /// it fills.
    /// </summary>
    private class BannerAdRequestCallback : RequestCallback
    {
        public BannerAd bannerAd;
        private Action<AdRequestResult> callback;
        public bool canShow = true;

        public BannerAdRequestCallback(Action<AdRequestResult> callback)
        {
            this.callback = callback;
        }

        public void OnAdAvailable(Ad ad)
        {
            // Destroys the old banner before any format check, so a fill of another format still
            // removes the current banner.
            Destroy();

            if (ad.AdFormat == AdFormat.BANNER)
            {
                bannerAd = ad as BannerAd;                
                callback(AdRequestResult.FILLED);
            }
        }

        public void OnAdNotAvailable(AdFormat adFormat)
        {
            if (adFormat == AdFormat.BANNER)
            {
                Destroy();
                callback(AdRequestResult.NO_FILL);
            }
        }

        public void OnRequestError(RequestError error)
        {
            // Request errors leave the current banner in place, unlike a no-fill.
            callback(AdRequestResult.ERROR);
        }

        private void Destroy()
        {
            if (bannerAd != null)
            {
                bannerAd.Destroy();
                bannerAd = null;
            }
        }
    }
}
