/*
 * Gathers one resolved VAST ad. The caller fills wrappers and inline, then ResolveMediaFile picks
 * an mp4 from inline's media files and InitTrackingUrls merges the tracking urls of every record
 * into one deduplicated list per event type. Both methods dereference inline, so it must be set
 * first. InitTrackingUrls adds dictionary keys with Add, so a second call on the same instance
 * throws ArgumentException. VastData holds the fields read from one Ad node and VastMediaFile
 * holds one MediaFile entry; both can render themselves as developer log text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarafen.Internal;

namespace Quarafen.Internal
{
	/// <summary>
	/// Represents a series of VastData objects resolved by wrapping
	/// </summary>
	/// 
	public class VastAdDataCollection  {

        public const int MAX_VAST_RETRIES = 5;
        /// <summary>
        /// Lowest acceptable bitrate, checked only for candidates whose bitrate is nonzero.
        /// </summary>
        private const int MIN_BITRATE = 700;
        /// <summary>
        /// Lowest acceptable width, used instead of bitrate when a candidate's bitrate is 0, which
        /// is what VastParser leaves when the attribute is missing or not numeric.
        /// </summary>
        private const int MIN_WIDTH = 800;
        /// <summary>
        /// InitTrackingUrls walks these in list order before inline, so wrapper urls come before
        /// inline ones in each merged list.
        /// </summary>
        public List<VastData> wrappers;
		public VastData inline;
        /// <summary>
        /// Holds one list for each event type other than Unsupported once InitTrackingUrls has run,
        /// and is empty until then.
        /// </summary>
        public Dictionary<VastEventType, List<string>> trackingUrlsByType;
        public int retryCount;

        /// <summary>
        /// Stays null until SelectMediaFile finds a match; sourceUrl reads it.
        /// </summary>
        private VastMediaFile _resolvedMediaFile;

		/// <summary>
		/// inline is left null here and must be assigned by the caller.
		/// </summary>
		public VastAdDataCollection() {
			wrappers = new List<VastData>();
            trackingUrlsByType = new Dictionary<VastEventType, List<string>>();
		}

		public string sourceUrl {
			get {
				return _resolvedMediaFile == null ? "Unresolved Source Url" : _resolvedMediaFile.mediaURI;
			}
		}

		/// <summary>
		/// Simple mp4 picker - picks the lowest bitrate mp4 that meets the minimum bitrate, or the minimum width when no bitrate is given
		/// </summary>
		/// <returns>true if vast data has valid media file specified</returns>
		public bool ResolveMediaFile() {
			return SelectMediaFile ();
		}

        private bool SelectMediaFile()
        {
            // Keeps entries whose type is exactly "video/mp4" (case-sensitive) and sorts them by
            // ascending bitrate, then by width, so entries with bitrate 0 come first.
            var videoFiles = inline.mediaFiles.Where(mf => mf.type.Equals("video/mp4"))
                    .OrderBy(mf => mf.bitrate)
                    .ThenBy(mf => mf.width)
                    .ToList();
            
            // A single candidate is taken without checking either threshold.
            if (videoFiles.Count == 1) {
                _resolvedMediaFile = videoFiles[0];
            } else if (videoFiles.Count > 1) {
                // Takes the first sorted entry that passes its test, so the lowest qualifying one
                // wins. For bitrates 500, 900 and 1500, 500 fails the 700 minimum and 900 is
                // chosen. A bitrate-0 entry 1024 wide would sort first and be chosen on width.
                foreach (var file in videoFiles) {
                    if (file.bitrate != 0) {
                        if (file.bitrate >= MIN_BITRATE) {
                            _resolvedMediaFile = file;
                            break;
                        }                    
                    } else  {
                        if (file.width >= MIN_WIDTH) {
                            _resolvedMediaFile = file;
                            break;
                        }              
                    }
                }

            }
            
            // False when nothing has been picked, either because no mp4 exists or because none
            // passed its threshold.
            return _resolvedMediaFile != null;
        }

        public void InitTrackingUrls () 
        {
            // Enum.GetValues yields every member of VastEventType; Unsupported gets no list.
            var eventTypes = Enum.GetValues(typeof(VastEventType)).Cast<VastEventType>();
            foreach (var type in eventTypes) {
                if (type == VastEventType.Unsupported) continue;
                trackingUrlsByType.Add(type, new List<string>());
                foreach (var wrappedVast in wrappers) {
                    CheckEventUrls(type, wrappedVast);
                }
                CheckEventUrls(type, inline);
            }
        }

        /// <summary>
        /// Appends each url not yet in the type's list, comparing strings through IndexOf, so a url
        /// repeated across wrappers keeps only its first position. A null list from GetEventUrls
        /// counts as empty.
        /// </summary>
        private void CheckEventUrls(VastEventType eventType, VastData vastData) {
            var eventUrls = GetEventUrls(eventType, vastData);
            if (eventUrls == null) eventUrls = new List<string>();
            List<string> knownUrlsForType = trackingUrlsByType[eventType];

            foreach (var url in eventUrls) {
                if (knownUrlsForType.IndexOf(url) == -1) {
                    knownUrlsForType.Add(url);
                }
            }
        }

        /// <summary>
        /// Error, Impression and ClickTracking map to the record's own lists. The progress events
        /// read trackingUris, which holds at most one uri per event, and wrap that uri in a new
        /// list.
        /// </summary>
        private List<string> GetEventUrls(VastEventType eventType, VastData vastData) {
            switch (eventType) {
                case VastEventType.Error:
                    return vastData.errorUris;
                case VastEventType.Impression:
                    return vastData.impressionUris;                
                case VastEventType.ClickTracking:
                    return vastData.clickTrackingUris;
                case VastEventType.CreativeView:
                case VastEventType.Start:
                case VastEventType.Midpoint:
                case VastEventType.FirstQuartile:
                case VastEventType.SecondQuartile:
                case VastEventType.ThirdQuartile:
                case VastEventType.FourthQuartile:
                case VastEventType.Complete:
                    var urls = new List<string>();
                    // An event the record has no entry for yields an empty list; trackingUris
                    // itself must be non-null.
                    if (vastData.trackingUris.ContainsKey(eventType)) urls.Add(vastData.trackingUris[eventType]);
                    return urls;
            }
            // Types outside the switch are logged and get null, which CheckEventUrls treats as an
            // empty list.
            QuarafenLogger.LogWarning(string.Format("VastAdData encountered unsupported event type {0} while sorting through tracking event urls.",eventType)); 
            return null;
        }
	}
}

/// <summary>
/// Simple data-holder class for Vast objects. Represents the various Vast XML nodes we support.
/// </summary>
public class VastData
{

    public VastAdType adType;
    public string adSystem;
    public string adTitle;
    /// <summary>
    /// Parse sets this only for Wrapper ads.
    /// </summary>
    public string vastAdTagUri;

    public string clickThroughUri;
    public List<string> errorUris;
    public List<string> impressionUris;
    /// <summary>
    /// Holds one uri per event; Parse keeps the first Tracking node it sees for each event.
    /// </summary>
    public Dictionary<VastEventType, string> trackingUris;
    public List<string> clickTrackingUris;
    public List<VastMediaFile> mediaFiles;

    public VastData()
    {
    }

    /// <summary>
    /// Loops over the lists and the dictionary directly, so each must be non-null. Media files are
    /// written through LogInfo using VastMediaFile.ToString.
    /// </summary>
    public void LogProperties()
    {
        QuarafenLogger.LogDeveloper("****Logging VAST Properties****");

        QuarafenLogger.LogDeveloper(string.Format("adType:{0}",adType));
        QuarafenLogger.LogDeveloper(string.Format("adSystem:{0}",adSystem));
        QuarafenLogger.LogDeveloper(string.Format("adTitle:{0}",adTitle));
        QuarafenLogger.LogDeveloper(string.Format("vastAdTagURI:{0}",vastAdTagUri));

        foreach (string uri in errorUris){
            QuarafenLogger.LogDeveloper(string.Format("errorURI:{0}",uri));
        }

        foreach (string uri in impressionUris){
            QuarafenLogger.LogDeveloper(string.Format("impressionURI:{0}",uri));
        }

        List<VastEventType> types = this.trackingUris.Keys.ToList<VastEventType>();
        foreach (VastEventType type in types){
            QuarafenLogger.LogDeveloper(string.Format("trackingEvent: {0} | URI: {1}",type,trackingUris[type]));
        }

        QuarafenLogger.LogDeveloper(string.Format("clickThroughURI: {0}",clickThroughUri));

        foreach (string uri in clickTrackingUris) {
            QuarafenLogger.LogDeveloper(string.Format("clickTrackingURI: {0}",uri));
        }

        foreach (VastMediaFile mediaFile in mediaFiles) {
            QuarafenLogger.LogInfo(mediaFile.ToString());
        }

        QuarafenLogger.LogDeveloper("****End VAST Properties****");
    }
}

/// <summary>
/// Collection of media files within MediaFile tags and associated media file attributes
/// </summary>
public class VastMediaFile
{	
    public string mediaURI;
    public string delivery;
    public string type;
    public int bitrate;
    public int width;
    public int height;
    public bool scalable;
    /// <summary>
    /// duration and skipOffset come from the enclosing Linear element, so all files of one creative
    /// share them; skipOffset is in seconds.
    /// </summary>
    public TimeSpan duration;
    public float skipOffset;

    public VastMediaFile(string mediaURI, string delivery, string type, int bitrate, int width, int height, bool scalable, TimeSpan duration, float skipOffset)
    {
        this.mediaURI = mediaURI;
        this.delivery = delivery;
        this.type = type;
        this.bitrate = bitrate;
        this.width = width;
        this.height = height;
        this.scalable = scalable;
        this.duration = duration;
        this.skipOffset = skipOffset;
    }

    /// <summary>
    /// Produces a multi-line dump with one field per line; duration is printed as total
    /// milliseconds.
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("----VAST Media File----");
        sb.AppendLine(string.Format("mediaURI:{0}", mediaURI));
        sb.AppendLine(string.Format("delivery:{0}", delivery));
        sb.AppendLine(string.Format("type:{0}", type));
        sb.AppendLine(string.Format("bitrate:{0}", bitrate));
        sb.AppendLine(string.Format("width:{0}", width));
        sb.AppendLine(string.Format("height:{0}", height));
        sb.AppendLine(string.Format("scalable:{0}", scalable));
        sb.AppendLine(string.Format("duration:{0}", duration.TotalMilliseconds));
        sb.AppendLine(string.Format("skipOffset:{0}", skipOffset));
        sb.AppendLine("---- End Vast Media File----");
        return sb.ToString();
    }
}
