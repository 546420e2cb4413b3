using System.Collections.Generic;
using UnityEngine;

namespace Quarafen.Internal
{
    public delegate void GenericHandler();
    public delegate void InitializationHandler(string apiKey, string appId, bool sandboxMode);
    public delegate void AdUnitReadyHandler(AdUnit adUnit);
    public delegate void DownloadHandler(GameObject prefab);
    public delegate void VideoLoadProgressHandler(long bytesLoaded, long bytesTotal);
    public delegate void VideoLoadCompleteHandler(string fileLocation);

    public enum PlacementType
    {
        Interstitial,
        Object3d
    }

    public enum AdType
    {
        Video360,
        VideoFlat,
        Object3d,
        None
    }

    /// <summary>
    /// From Fatal up to Developer; QuarafenLogger prints a level when the verbosity is at or above it.
    /// </summary>
    public enum Verbosity
    {
        Fatal,
        Error,
        Warn,
        Info,
        Debug,
        Developer
    }

    /// <summary>
    /// Names match the VAST element names, as the parser compares and queries with them.
    /// </summary>
    public enum VastAdType
    {
        None,
        InLine,
        Wrapper
    }

    public enum VastEventType
    {
        Unsupported,
        CreativeView,
        Start,
        Midpoint,
        FirstQuartile,
        SecondQuartile,
        ThirdQuartile,
        FourthQuartile,
        Complete,
        Error,
        Impression,
        ClickTracking
    }

    public enum Object3dAlignment
    {
        Middle,
        Bottom
    }

    public enum DebugUIAnchor
    {
        UpperCenter,
        MiddleCenter,
        BottomCenter
    }

    public interface INotification
    {
        void SendNotification(string title, string message, string url);
    }

    public interface IVastEvent
    {
        List<string> trackingUrls { get; }
    }
}
