// Stand-in for the ad network SDK (namespace FyberPlugin): requesters fill a frame later, ads play for
// a few seconds of game time and close, banners show, hide and destroy. Each step prints one line.
// Host calls: Fyber.Fills (false = no fill), Fyber.AdSeconds, Fyber.Playing, Fyber.CloseAd(), Fyber.Banner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FyberPlugin
{
    public enum AdFormat { INTERSTITIAL, REWARDED_VIDEO, BANNER }

    public enum AdStatus { OK, Error }

    public class AdResult
    {
        public AdFormat AdFormat { get; internal set; }
        public AdStatus Status { get; internal set; }
        public string Message { get; internal set; }
    }

    public class RequestError
    {
        public string Description { get; internal set; }
    }

    public interface RequestCallback
    {
        void OnAdAvailable(Ad ad);
        void OnAdNotAvailable(AdFormat adFormat);
        void OnRequestError(RequestError error);
    }

    public interface AdCallback
    {
        void OnAdStarted(Ad ad);
        void OnAdFinished(AdResult result);
    }

    public static class FyberLogger
    {
        /// <summary>
        /// Empty in this stub, so the flag changes nothing. In the SDK it switches the plugin's own
        /// logging on or off.
        /// </summary>
        public static void EnableLogging(bool enable) { }
    }

    /// <summary>Native SDK errors; nothing here fails natively, so it is never raised.</summary>
    public static class FyberCallback
    {
        public static event Action<string> NativeError;
    }

    /// <summary>The SDK's user notifications (toasts on reward or completion); none is shown here.</summary>
    public class Settings
    {
        public Settings NotifyUserOnReward(bool notify) { return this; }
        public Settings NotifyUserOnCompletion(bool notify) { return this; }
    }

    public class Fyber
    {
        /// <summary>When false, every request answers OnAdNotAvailable.</summary>
        public static bool Fills = true;
        /// <summary>Seconds of game time a started interstitial or rewarded video plays.</summary>
        public static float AdSeconds = 5f;
        /// <summary>The interstitial or rewarded video now on screen, or null.</summary>
        public static Ad Playing { get; private set; }
        /// <summary>The banner placed last and not destroyed, or null.</summary>
        public static BannerAd Banner { get; internal set; }

        private static readonly List<(AdFormat format, string placementId, RequestCallback callback, int frame)> pending = new();
        private static float playedFor;

        static Fyber()
        {
            EngineLoop.PackagesUpdate += Update;
            EngineLoop.Resetting += Clear;
        }

        /// <summary>
        /// The SDK is set up with this app id. Here the id is ignored and a new instance is
        /// returned on each call.
        /// </summary>
        public static Fyber With(string appId) { return new Fyber(); }

        /// <summary>
        /// The token is ignored here, though the SDK uses it to secure its requests.
        /// </summary>
        public Fyber WithSecurityToken(string token) { return this; }

        public Settings Start()
        {
            Console.WriteLine("[ads] sdk started");
            return new Settings();
        }

        /// <summary>Closes the playing ad early, as a user's close tap would. False if none plays.</summary>
        public static bool CloseAd()
        {
            if (Playing == null) return false;
            Finish(Playing.AdFormat == AdFormat.INTERSTITIAL ? "CLOSE_FINISHED" : "CLOSE_ABORTED");
            return true;
        }

        internal static string Describe(AdFormat format)
        {
            return format == AdFormat.INTERSTITIAL ? "interstitial" : format == AdFormat.REWARDED_VIDEO ? "rewarded video" : "banner";
        }

        internal static void Enqueue(AdFormat format, string placementId, RequestCallback callback)
        {
            pending.Add((format, placementId, callback, Time.frameCount));
            Console.WriteLine("[ads] " + Describe(format) + " requested");
        }

        internal static void Play(Ad ad)
        {
            if (Playing != null) Finish("CLOSE_ABORTED");
            Playing = ad;
            playedFor = 0f;
            Console.WriteLine("[ads] " + Describe(ad.AdFormat) + " shown");
            if (ad.Callback != null) ad.Callback.OnAdStarted(ad);
        }

        private static void Finish(string message)
        {
            Ad ad = Playing;
            Playing = null;
            Console.WriteLine("[ads] " + Describe(ad.AdFormat) + " closed (" + message + ")");
            if (ad.Callback != null) ad.Callback.OnAdFinished(new AdResult { AdFormat = ad.AdFormat, Status = AdStatus.OK, Message = message });
        }

        private static void Update()
        {
            if (Playing != null)
            {
                playedFor += Time.deltaTime;
                if (playedFor >= AdSeconds - 1e-4f) Finish("CLOSE_FINISHED");
            }
            var due = pending.FindAll(p => p.frame < Time.frameCount);
            pending.RemoveAll(p => p.frame < Time.frameCount);
            foreach (var p in due)
            {
                if (!Fills)
                {
                    Console.WriteLine("[ads] " + Describe(p.format) + " not available");
                    p.callback?.OnAdNotAvailable(p.format);
                    continue;
                }
                Ad ad = p.format == AdFormat.BANNER ? new BannerAd() : new Ad();
                ad.AdFormat = p.format;
                ad.PlacementId = p.placementId;
                Console.WriteLine("[ads] " + Describe(p.format) + " filled");
                p.callback?.OnAdAvailable(ad);
            }
        }

        private static void Clear()
        {
            pending.Clear();
            Playing = null;
            Banner = null;
            Fills = true;
            AdSeconds = 5f;
        }
    }

    public class Ad
    {
        public AdFormat AdFormat { get; internal set; }
        public string PlacementId { get; internal set; }
        internal AdCallback Callback;

        public Ad WithCallback(AdCallback callback) { Callback = callback; return this; }

        public virtual void Start() { Fyber.Play(this); }
    }

    public class BannerAd : Ad
    {
        public bool AtTop { get; private set; }
        public bool Visible { get; private set; }
        public bool Destroyed { get; private set; }

        public BannerAd DisplayAtTop() { AtTop = true; return this; }

        public override void Start()
        {
            Fyber.Banner = this;
            Show();
        }

        public void Show()
        {
            if (Destroyed) return;
            Visible = true;
            Console.WriteLine("[ads] banner shown" + (AtTop ? " at top" : " at bottom"));
        }

        public void Hide()
        {
            if (Destroyed) return;
            Visible = false;
            Console.WriteLine("[ads] banner hidden");
        }

        public void Destroy()
        {
            if (Destroyed) return;
            Visible = false;
            Destroyed = true;
            if (Fyber.Banner == this) Fyber.Banner = null;
            Console.WriteLine("[ads] banner destroyed");
        }
    }

    /// <summary>A banner size for one mediated network.</summary>
    public class NetworkBannerSize
    {
        public string Name { get; }
        internal NetworkBannerSize(string name) { Name = name; }
    }

    public static class AdMobNetworkBannerSizes
    {
        public static readonly NetworkBannerSize BANNER = new NetworkBannerSize("AdMob BANNER");
    }

    public static class FacebookNetworkBannerSizes
    {
        public static readonly NetworkBannerSize BANNER_50 = new NetworkBannerSize("Facebook BANNER_50");
    }

    public abstract class Requester<T> where T : Requester<T>
    {
        protected RequestCallback callback;
        protected string placementId;
        protected abstract AdFormat Format { get; }

        public T WithCallback(RequestCallback callback) { this.callback = callback; return (T)this; }

        public T WithPlacementId(string placementId) { this.placementId = placementId; return (T)this; }

        public void Request() { Fyber.Enqueue(Format, placementId, callback); }
    }

    public class InterstitialRequester : Requester<InterstitialRequester>
    {
        protected override AdFormat Format => AdFormat.INTERSTITIAL;
        public static InterstitialRequester Create() { return new InterstitialRequester(); }
    }

    public class RewardedVideoRequester : Requester<RewardedVideoRequester>
    {
        protected override AdFormat Format => AdFormat.REWARDED_VIDEO;
        public static RewardedVideoRequester Create() { return new RewardedVideoRequester(); }
    }

    public class BannerRequester : Requester<BannerRequester>
    {
        protected override AdFormat Format => AdFormat.BANNER;
        public static BannerRequester Create() { return new BannerRequester(); }
        /// <summary>Sizes only choose among mediated networks; the stand-in has one placeholder banner.</summary>
        public BannerRequester WithNetworkSize(NetworkBannerSize size) { return this; }
    }
}
