/*
 * Holds the data for one ad: its placement kind, identifiers, resource and click-through URLs, and
 * a VAST data collection that exists only when the ad is flagged as VAST. The adType property maps
 * the type string to the AdType enum each time it is read.
 */
namespace Quarafen.Internal
{
    public class AdUnitInfo
    {
        public PlacementType placementType;
        public string adTypeString;

        public string placementId;
        public string adId;
        public string requestId;

        public string resourceUrl;
        public string clickThroughUrl;
        public bool isVast;
        public VastAdDataCollection vastAdData;

        public AdUnitInfo(PlacementType type, string placementId, string adTypeString, string adId, string requestId, string dataSourceUrl, string clickThroughUrl, bool isVast = false)
        {
            placementType = type;
            this.placementId = placementId;
            this.adTypeString = adTypeString;
            this.adId = adId;
            this.requestId = requestId;
            this.resourceUrl = dataSourceUrl;
            this.clickThroughUrl = clickThroughUrl;
            this.isVast = isVast;

            // vastAdData stays null for non-VAST ads, and the launcher checks for null before it
            // sends VAST events.
            if (isVast)
                vastAdData = new VastAdDataCollection();
        }

        public AdType adType
        {
            get
            {
                switch (adTypeString)
                {
                case "video3d":
                    return AdType.Video360;
                case "video2d":
                    return AdType.VideoFlat;
                case "image3d":
                    return AdType.Object3d;
                // Any unrecognised string, including null, is logged and maps to AdType.None; for
                // example "image2d" yields None.
                default:
                    QuarafenLogger.LogError("Unexpected ad type string: " + adTypeString);
                    return AdType.None;
                }
            }
        }
    }
}
