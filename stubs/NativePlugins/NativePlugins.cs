// Stand-in for the native popups and sharing plugins (MNP, UM_ShareUtility): each call prints what the
// device would show or send and records it (MNP.Shown, MNP.PreloaderVisible, UM_ShareUtility.Posts);
// the records are cleared when the engine loop resets.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MNP
{
    public static readonly List<string> Shown = new List<string>();
    public static bool PreloaderVisible { get; private set; }

    static MNP() { EngineLoop.Resetting += () => { Shown.Clear(); PreloaderVisible = false; }; }

    public static void ShowPreloader(string title, string message)
    {
        PreloaderVisible = true;
        Record("[popup] preloader: " + title + " / " + message);
    }

    public static void HidePreloader()
    {
        PreloaderVisible = false;
        Record("[popup] preloader hidden");
    }

    private static void Record(string line)
    {
        Shown.Add(line);
        Console.WriteLine(line);
    }
}

public static class UM_ShareUtility
{
    public class Post
    {
        public string Network;
        public string Caption;
        public string Text;
        public Texture2D Image;
    }

    public static readonly List<Post> Posts = new List<Post>();

    static UM_ShareUtility() { EngineLoop.Resetting += Posts.Clear; }

    public static void FacebookShare(string text, Texture2D image) { Share("facebook", null, text, image); }

    public static void TwitterShare(string text, Texture2D image) { Share("twitter", null, text, image); }

    public static void InstagramShare(Texture2D image) { Share("instagram", null, null, image); }

    public static void ShareMedia(string caption, string message) { Share("share sheet", caption, message, null); }

    private static void Share(string network, string caption, string text, Texture2D image)
    {
        Posts.Add(new Post { Network = network, Caption = caption, Text = text, Image = image });
        string line = "[share] " + network + ":";
        if (caption != null) line += " [" + caption + "]";
        if (text != null) line += " " + text;
        if (image != null) line += " (image " + image.width + "x" + image.height + ")";
        else if (network != "share sheet") line += " (no image)";
        Console.WriteLine(line);
    }
}
