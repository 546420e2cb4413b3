/*
 * These are plain classes with public fields whose names are the JSON keys, marked Serializable so
 * a field-based JSON mapper can fill and write them.
 */
using System;

/// <summary>
/// The JSON the SDK reads from its settings file and its servers, and the events it sends.
/// </summary>
namespace QuarafenJson
{
    [Serializable]
    public class UserSettings
    {
        public string apiKey;
        public string appId;
        public string verbosity;
        public bool sandboxMode;
    }

    [Serializable]
    public class Config
    {
        public bool active;
        public int requestTimeoutMs;
        public string trackingServer;
        public string adServer;
        public float gazeMinSize;
        public float gazeMinDotProduct;
    }

    [Serializable]
    public class Placement
    {
        public string id;
        public string message;
        public string requestId;
        public string type;
        public string url;
        public string adType;
        public string adId;
        public string clickthroughUrl;
        public bool vast;
    }

    [Serializable]
    public class RemoteResponse
    {
        /// <summary>
        /// These are the same keys as the error body the ad server sends for an unknown placement
        /// id, e.g. {"message":"invalid placement id","id":"x"}.
        /// </summary>
        public string message;
        public string id;
    }

    [Serializable]
    public class RemoteEvent
    {
        public string eventType;
        public string placementId;
        public string adType;
        public string adId;
        public string requestId;
        public bool vast;
        public float timeMeasured;
    }
}
