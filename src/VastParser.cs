/*
 * Turns a VAST XML string into one VastData. It reads the first Ad, treats the name of its first
 * child as the ad type, and uses that name as the XPath prefix for the AdSystem, AdTitle, Error,
 * Impression and Creative lookups. Each Linear creative contributes tracking uris and click uris,
 * and for InLine ads only, media files. Missing nodes and attributes come back as empty strings
 * from ParseNodeValue and ParseAttribute, and numbers that fail to parse become 0.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Quarafen.Internal;

/// <summary>
/// Marshalls Vast XML received from API GW into data for Quarafen's VastData class
/// </summary>
public class VastParser
{        
    /// <summary>
    /// Holds no state; Parse and its helpers are static.
    /// </summary>
    public VastParser()
    {
    }

    public static VastData Parse(string xml)
    {       
		XmlDocument doc = new XmlDocument();
		// With no resolver, references to external resources such as a DTD are not fetched while
		// loading.
		doc.XmlResolver = null;
		// Malformed XML makes LoadXml throw an XmlException, which is not caught here.
		doc.LoadXml(xml);
    
		VastData vastData = new VastData();

		// The path starts at the document root, so only a root VAST element's first Ad child is
		// read; without one the method returns null.
		XmlNode vast = doc.SelectSingleNode("VAST/Ad");

		if (vast == null) {
			QuarafenLogger.LogDeveloper ("Received empty VAST File");
			return null;
		}

		// Only the exact names InLine and Wrapper are recognised; anything else gives None.
		vastData.adType = GetNodeType(vast.FirstChild.Name);

		if (vastData.adType == VastAdType.Wrapper)
		{				
			vastData.vastAdTagUri = ParseNodeValue (vast.SelectSingleNode ("Wrapper/VASTAdTagURI"));
		}

		// The enum name doubles as the element name, for example "Wrapper/AdSystem". For None the
		// path "None/AdSystem" matches nothing, which leaves empty strings and lists.
		var markupType = vastData.adType.ToString();
		vastData.adSystem = ParseNodeValue (vast.SelectSingleNode(string.Format("{0}/AdSystem", markupType)));
		vastData.adTitle = ParseNodeValue (vast.SelectSingleNode(string.Format("{0}/AdTitle", markupType)));

		vastData.errorUris = new List<string>();
		XmlNodeList errors = vast.SelectNodes (string.Format("{0}/Error",markupType));
		if (errors != null) {
			foreach (XmlNode errorNode in errors) {
				vastData.errorUris.Add (ParseNodeValue (errorNode));
			}
		}

		vastData.impressionUris = new List<string>();
		XmlNodeList impressions = vast.SelectNodes (string.Format("{0}/Impression", markupType));
		if (impressions != null) {
			foreach (XmlNode impressionNode in impressions) {
				vastData.impressionUris.Add (ParseNodeValue (impressionNode));
			}
		}

		vastData.mediaFiles = new List<VastMediaFile>();
        // Created once per ad, not per creative, so across creatives the first Tracking uri for
        // each event is the one kept.
        vastData.trackingUris = new Dictionary<VastEventType, string>();

		XmlNodeList vastCreatives = vast.SelectNodes (string.Format("{0}/Creatives/Creative", markupType));

		foreach (XmlNode vastCreative in vastCreatives)
		{
			XmlNode vastLinear = vastCreative.SelectSingleNode ("Linear");

			if (vastLinear == null) {
				continue;
			}

			// Matches Tracking elements at any depth under Linear.
			XmlNodeList trackingNodes = vastLinear.SelectNodes (".//Tracking");

			if (trackingNodes != null && trackingNodes.Count > 0) {
				
                foreach (XmlNode vastTracking in trackingNodes) {
                    // Unknown event names are logged and skipped; a repeated event keeps its
                    // earlier uri.
                    VastEventType eventType = GetTrackingEvent(ParseAttribute(vastTracking, "event"));
                    if (eventType == VastEventType.Unsupported) continue;
                    if (!vastData.trackingUris.ContainsKey(eventType)) {
                        string trackingUri = ParseNodeValue(vastTracking);
                        vastData.trackingUris.Add(eventType, trackingUri);
                    } else {
                        continue;
                    }
                }
			}


            vastData.clickTrackingUris = new List<string>();
			XmlNodeList clickTrackings = vastLinear.SelectNodes (".//ClickTracking");
			if (clickTrackings != null && clickTrackings.Count > 0) {					
				foreach (XmlNode clickTrackingTag in clickTrackings) {
					vastData.clickTrackingUris.Add(ParseNodeValue(clickTrackingTag));
				}
			}

            // Assigned only when the element exists, so a creative without one leaves the previous
            // value in place.
            XmlNode clickThroughURI = vastLinear.SelectSingleNode(".//ClickThrough");
            if (clickThroughURI != null)
            {
                vastData.clickThroughUri = ParseNodeValue(clickThroughURI);
            }


			// Wrapper ads get no media files here; the media file is picked from the inline
			// record.
			if (vastData.adType == VastAdType.InLine) {

				// VAST Media File tag parsing 
				string skipOffsetString = ParseAttribute(vastLinear, "skipoffset");
				// A missing or unparsable Duration leaves TimeSpan.Zero, because the result of
				// TryParse is ignored.
				string durationString = ParseNodeValue (vastLinear.SelectSingleNode ("Duration"));

				TimeSpan duration;
				TimeSpan.TryParse (durationString, out duration);

				// The skip offset is kept in seconds; VAST gives it as HH:MM:SS(.mmm) or as a
				// percentage of the duration.
				float skipOffset = 0;
				TimeSpan skipTime;
				// For "25%" with a duration of 00:00:40, 25 / 100 * 40 gives 10 seconds, and
				// "00:00:05" gives 5 seconds. A missing attribute reads as "" and fails both
				// tests, leaving 0.
				if (skipOffsetString.EndsWith ("%") && float.TryParse (skipOffsetString.TrimEnd ('%'), out skipOffset))
					skipOffset = skipOffset / 100f * (float)duration.TotalSeconds;
				else if (TimeSpan.TryParse (skipOffsetString, out skipTime))
					skipOffset = (float)skipTime.TotalSeconds;
				// Selected relative to the creative, so only MediaFile elements under its direct
				// Linear/MediaFiles children count.
				XmlNodeList vastMediaFileList = vastCreative.SelectNodes ("Linear/MediaFiles/MediaFile");

				foreach (XmlNode vastMediaFileNode in vastMediaFileList)
				{
                    
					string mediaURI = ParseNodeValue (vastMediaFileNode);
					string delivery = ParseAttribute (vastMediaFileNode, "delivery");
					string vastMediaFileType = ParseAttribute (vastMediaFileNode, "type");

					// A missing or non-numeric bitrate stays 0, which makes SelectMediaFile judge
					// the file by width instead.
					int bitrate;
					int.TryParse (ParseAttribute (vastMediaFileNode, "bitrate"), out bitrate);
					int width;
					int.TryParse (ParseAttribute (vastMediaFileNode, "width"), out width);

					int height;
					int.TryParse (ParseAttribute (vastMediaFileNode, "height"), out height);

					bool scalable;
					// bool.TryParse accepts "true" or "false" in any case; anything else gives
					// false.
					bool.TryParse (ParseAttribute (vastMediaFileNode, "scalable"), out scalable);

                    vastData.mediaFiles.Add(new VastMediaFile(mediaURI, delivery, vastMediaFileType, bitrate, width, height, scalable, duration, skipOffset));
				}
			}
		}
		return vastData;
    }    

    /// <summary>
    /// Gets xml type and maps to enum if applicable.
    /// </summary>
    /// <returns>Returns VAST XML XmlMarkup</returns>
    /// <param name="nodeName">Name of Vast xml doc node</param>
    private static VastAdType GetNodeType(string nodeName)
    {
        if (nodeName == VastAdType.InLine.ToString())
            return VastAdType.InLine;
        if (nodeName == VastAdType.Wrapper.ToString())
            return VastAdType.Wrapper;

        return VastAdType.None;
    }

    /// <summary>
    /// Matches VAST event names case-sensitively. Null or any other name, such as "pause", is
    /// logged and returns Unsupported, which Parse skips.
    /// </summary>
    private static VastEventType GetTrackingEvent(string eventString) {
        if (eventString != null) {
            switch (eventString) {
                case "creativeView":
                    return VastEventType.CreativeView;
                case "start":
                    return VastEventType.Start;
                case "midpoint":
                    return VastEventType.Midpoint;
                case "firstQuartile":
                    return VastEventType.FirstQuartile;
                case "thirdQuartile":
                    return VastEventType.ThirdQuartile;
                case "fourthQuartile":
                    return VastEventType.FourthQuartile;
                case "complete":
                    return VastEventType.Complete;
            }
        }
        QuarafenLogger.LogWarning(string.Format("VastParser encountered unsupported event type {0}",eventString));
        return VastEventType.Unsupported;
    }

	/// <summary>
	/// Parses xml attribute value
	/// </summary>
	/// <param name="xmlNode">Xml node.</param>
	/// <param name="attributeName"> Attribute name,</param>
	private static string ParseAttribute(XmlNode xmlNode, string attributeName) {
		// Returns the value of the first attribute whose name matches exactly, or "" when none
		// does.
		foreach (XmlAttribute attribute in xmlNode.Attributes) {   
            if (attribute.Name.Equals (attributeName))
				return attribute.Value;
     
		}
		return string.Empty;
	}

	/// <summary>
	/// Reads only the first child's Value, which a text node or a CDATA section carries. A null
	/// node, a node with no children, or an element as first child gives "".
	/// </summary>
	private static string ParseNodeValue(XmlNode node) {
		if(node != null && node.FirstChild != null && node.FirstChild.Value != null) {
			return node.FirstChild.Value;
		}
		return string.Empty;
	}

	private static void ParseNode (XmlNode node) {

		var sb = new System.Text.StringBuilder ();
		sb.Append (string.Format ("name: {0} | type: {1} ", node.Name, node.NodeType));

		// Parse Attributes
		if (node.Attributes != null && node.Attributes.Count > 0) {
			sb.Append ("| attributes: ");
			foreach (XmlAttribute attribute in node.Attributes) {
				sb.Append (string.Format(" {0}={1} ", attribute.Name, attribute.Value));
			}
		}

		// Parse node value of valid
        if (node.FirstChild != null && node.FirstChild.Value != null)
        {
            sb.Append(string.Format("| value: {0}", node.FirstChild.Value));
        }

	}
}
