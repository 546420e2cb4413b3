/*
 * Carries the outcome of a web request to ResponseHandler callbacks. RemoteResponseData holds the
 * status, error, body text and raw bytes, and RemoteOriginData lets VAST requests pass their
 * AdUnitInfo through to the handlers.
 */
using System;
using UnityEngine;
using QuarafenJson;

namespace Quarafen.Internal
{
    public delegate void ResponseHandler(RemoteResponseData data, RemoteOriginData origin);

    public struct RemoteResponseData
    {
        public int status;
        public string error;
        public string text;
        public byte[] bytes;

        public RemoteResponseData(int status, string error, string text, byte[] bytes)
        {
            this.status = status;
            this.error = error;
            this.text = text;
            this.bytes = bytes;
        }

        public override string ToString()
        {
            return string.Format("({0}): {1}, {2}", status, error, text);
        }

        public bool IsInvalidPlacement(out string placementId)
        {
            // Parses the body as JSON. Only an exact, case-sensitive message of "invalid placement
            // id" counts, and the id is then taken from the same payload.
            RemoteResponse response = JsonUtility.FromJson<QuarafenJson.RemoteResponse>(text);

            string message = response.message;

            if (message == "invalid placement id")
            {
                placementId = response.id;
                return true;
            }
            else
            {
                placementId = null;
                return false;
            }
        }

        public bool IsAppPaused()
        {
            // Needs status 400 and a body of exactly "app not live"; text must be non-null here.
            return status == 400 && text.Equals("app not live");
        }
    }

    public class RemoteOriginData
    {
        public AdUnitInfo adUnitInfo;

        public RemoteOriginData(AdUnitInfo adUnitInfo)
        {
            this.adUnitInfo = adUnitInfo;
        }
    }
}
