/*
 * Defines the events sent to the remote service and how each becomes a JSON body and an endpoint
 * suffix. Json serializes the object built by CreateJson with JsonUtility. Subclasses override
 * CreateJson by calling base and then filling more fields, so each level adds its own data. Middle
 * layers set shared data: placement events carry an id, ad-unit events copy the ad's identifiers,
 * usage events add a time, and analytics events fix the suffix. Concrete classes supply the event
 * type string and, where their layer does not, the suffix.
 */
using Quarafen.Internal;
using UnityEngine;
using UnityEngine.Networking;

namespace Quarafen.Internal {
    public abstract class RemoteEventData {

        #region Properties

        /// <summary>
        /// Endpoint suffix for the event. It is abstract here and supplied by UsageEvent,
        /// AnalyticsEvent, or each concrete tracking and request event.
        /// </summary>
        public abstract string destinationUrlSuffix { get; }

        /// <summary>
        /// Built fresh on every read, so changes to the event's public fields after construction
        /// appear in the next Json.
        /// </summary>
        public string Json {
            get {
                return JsonUtility.ToJson(CreateJson());
            }
        }

        /// <summary>
        /// The name written to the eventType field, set in the base CreateJson before any subclass
        /// adds its fields.
        /// </summary>
        protected abstract string EventType { get; }

        #endregion

        #region Protected methods

        protected virtual QuarafenJson.RemoteEvent CreateJson() {
            return new QuarafenJson.RemoteEvent {
                eventType = this.EventType
            };
        }

        #endregion
    }

    public abstract class PlacementEvent : RemoteEventData {
        /// <summary>
        /// PlacementEvent itself writes nothing to the JSON; its subclass adds placementId in its
        /// own CreateJson.
        /// </summary>
        public string placementId;

        public PlacementEvent(string placementId) {
            this.placementId = placementId;
        }
    }

    public abstract class AdUnitEvent : RemoteEventData {
        public AdUnitInfo adUnitData;

        public AdUnitEvent(AdUnitInfo data) {
            this.adUnitData = data;
        }

        /// <summary>
        /// Copies the placement id, ad type, ad id, request id and VAST flag from the ad's info
        /// into every ad-unit event, after the base has set eventType.
        /// </summary>
        protected override QuarafenJson.RemoteEvent CreateJson() {
            var data = base.CreateJson();
            data.placementId = adUnitData.placementId;
            data.adType = adUnitData.adTypeString;
            data.adId = adUnitData.adId;
            data.requestId = adUnitData.requestId;
            data.vast = adUnitData.isVast;
            return data;
        }
    }

    public abstract class UsageEvent : RemoteEventData {
        /// <summary>
        /// Elapsed time written to timeMeasured for the session events below.
        /// </summary>
        public float timeElapsed;

        public UsageEvent(float timeElapsed) {
            this.timeElapsed = timeElapsed;
        }

        #region Overrides

        /// <summary>
        /// All usage events share this endpoint.
        /// </summary>
        public override string destinationUrlSuffix {
            get {
                return "/usage";
            }
        }

        protected override QuarafenJson.RemoteEvent CreateJson() {
            var data = base.CreateJson();
            data.timeMeasured = timeElapsed;
            return data;
        }

        #endregion
    }

    /// <summary>
    /// TrackingEvent adds no suffix, so each tracking event below names its own: the quartile and
    /// impression events use "/impression" and CallToActionEvent uses "/cta".
    /// </summary>
    public abstract class TrackingEvent : AdUnitEvent {
        #region Constructors
        protected TrackingEvent(AdUnitInfo data) : base(data) { }
        #endregion
    }

    public abstract class AnalyticsEvent : AdUnitEvent {
        #region Constructors
        protected AnalyticsEvent(AdUnitInfo data) : base(data) { }
        #endregion

        #region Overrides

        /// <summary>
        /// EnterView, LeaveView, EnterGaze and LeaveGaze inherit this endpoint.
        /// </summary>
        public override string destinationUrlSuffix {
            get {
                return "/analytics";
            }
        }

        #endregion
    }

    public class EnterViewEvent : AnalyticsEvent {
        #region Constructors

        public EnterViewEvent(AdUnitInfo data) : base(data) { }

        #endregion

        #region Overrides

        protected override string EventType {
            get {
                return "EnterView";
            }
        }

        #endregion
    }

    public class LeaveViewEvent : AnalyticsEvent {
        /// <summary>
        /// The -1 default is overwritten by the constructor, which is the only way to create the
        /// event.
        /// </summary>
        public float timeInView = -1f;

        public LeaveViewEvent(AdUnitInfo data, float timeInView) : base(data) {
            this.timeInView = timeInView;
        }

        #region Overrides

        protected override string EventType {
            get {
                return "LeaveView";
            }
        }

        /// <summary>
        /// The view duration goes into timeMeasured, the same field the usage events use for their
        /// elapsed time.
        /// </summary>
        protected override QuarafenJson.RemoteEvent CreateJson() {
            var data = base.CreateJson();
            data.timeMeasured = timeInView;
            return data;
        }

        #endregion
    }

    /// <summary>
    /// Sent to the same endpoint as ImpressionEvent and told apart only by its event type string.
    /// </summary>
    public class FirstQuartileViewedEvent : TrackingEvent {
        #region Constructors

        public FirstQuartileViewedEvent(AdUnitInfo data) : base(data) { }

        #endregion

        #region Overrides

        public override string destinationUrlSuffix {
            get {
                return "/impression";
            }
        }

        protected override string EventType {
            get {
                return "DisplayFirstQuartile";
            }
        }

        #endregion
    }

    /// <summary>
    /// Same shape as the first quartile event; only the type string differs.
    /// </summary>
    public class SecondQuartileViewedEvent : TrackingEvent {
        #region Constructors

        public SecondQuartileViewedEvent(AdUnitInfo data) : base(data) { }

        #endregion

        #region Overrides

        public override string destinationUrlSuffix {
            get {
                return "/impression";
            }
        }

        protected override string EventType {
            get {
                return "DisplaySecondQuartile";
            }
        }

        #endregion
    }

    public class ThirdQuartileViewedEvent : TrackingEvent {
        #region Constructors

        public ThirdQuartileViewedEvent(AdUnitInfo data) : base(data) { }

        #endregion

        #region Overrides

        public override string destinationUrlSuffix {
            get {
                return "/impression";
            }
        }

        protected override string EventType {
            get {
                return "DisplayThirdQuartile";
            }
        }

        #endregion
    }

    public class FourthQuartileViewedEvent : TrackingEvent {
        #region Constructors

        public FourthQuartileViewedEvent(AdUnitInfo data) : base(data) { }

        #endregion

        #region Overrides

        public override string destinationUrlSuffix {
            get {
                return "/impression";
            }
        }

        protected override string EventType {
            get {
                return "DisplayFourthQuartile";
            }
        }

        #endregion
    }

    /// <summary>
    /// The type string is StartGaze rather than the class name. The server sees the name from
    /// EventType.
    /// </summary>
    public class EnterGazeEvent : AnalyticsEvent {
        #region Constructors

        public EnterGazeEvent(AdUnitInfo data) : base(data) { }

        #endregion

        #region Overrides

        protected override string EventType {
            get {
                return "StartGaze";
            }
        }
        
        #endregion
    }

    public class LeaveGazeEvent : AnalyticsEvent {
        /// <summary>
        /// As with timeInView, the -1 default never survives construction.
        /// </summary>
        public float timeInGaze = -1f;

        public LeaveGazeEvent(AdUnitInfo data, float timeInGaze) : base(data) {
            this.timeInGaze = timeInGaze;
        }

        #region Overrides

        protected override string EventType {
            get {
                return "EndGaze";
            }
        }

        /// <summary>
        /// The gaze duration, which Object3dPlacementTracker accumulates from the first gazed
        /// frame, goes into timeMeasured.
        /// </summary>
        protected override QuarafenJson.RemoteEvent CreateJson() {
            var data = base.CreateJson();
            data.timeMeasured = timeInGaze;
            return data;
        }

        #endregion
    }

    /// <summary>
    /// The time passed in is stored unchanged in timeMeasured.
    /// </summary>
    public class BeginSessionEvent : UsageEvent {
        #region Constructors

        public BeginSessionEvent(float timeElapsed) : base(timeElapsed) { }

        #endregion

        #region Overrides

        protected override string EventType {
            get {
                return "BeginSession";
            }
        }
        
        #endregion
    }

    public class PauseSessionEvent : UsageEvent {
        #region Constructors

        public PauseSessionEvent(float timeElapsed) : base(timeElapsed) { }

        #endregion

        #region Overrides

        protected override string EventType {
            get {
                return "PauseSession";
            }
        }
        
        #endregion
    }

    public class ResumeSessionEvent : UsageEvent {
        #region Constructors

        public ResumeSessionEvent(float timeElapsed) : base(timeElapsed) { }

        #endregion

        #region Overrides

        protected override string EventType {
            get {
                return "ResumeSession";
            }
        }
        
        #endregion
    }

    public class EndSessionEvent : UsageEvent {
        #region Constructors

        public EndSessionEvent(float timeElapsed) : base(timeElapsed) { }

        #endregion

        #region Overrides

        protected override string EventType {
            get {
                return "EndSession";
            }
        }
        
        #endregion
    }

    public class RequestEvent : PlacementEvent {
        #region Constructors

        public RequestEvent(string placementId) : base(placementId) {
            this.placementId = placementId;
        }

        #endregion

        #region Overrides

        public override string destinationUrlSuffix {
            get {
                return "/request";
            }
        }

        protected override string EventType {
            get {
                return "Request";
            }
        }

        /// <summary>
        /// PlacementEvent has no CreateJson override, so the id is written here; otherwise the
        /// request body would carry only eventType.
        /// </summary>
        protected override QuarafenJson.RemoteEvent CreateJson() {
            var data = base.CreateJson();
            data.placementId = placementId;
            return data;
        }

        #endregion
    }

    /// <summary>
    /// Object3dPlacementTracker sends this on the first gaze of a unit, once per tracked period.
    /// </summary>
    public class ImpressionEvent : TrackingEvent {
        #region Constructors

        public ImpressionEvent(AdUnitInfo info) : base(info) { }

        #endregion

        #region Overrides

        public override string destinationUrlSuffix {
            get {
                return "/impression";
            }
        }

        protected override string EventType {
            get {
                return "Impression";
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the same ad identifiers as the other tracking events but posts to "/cta".
    /// </summary>
    public class CallToActionEvent : TrackingEvent {
        #region Constructors

        public CallToActionEvent(AdUnitInfo data) : base(data) { }

        #endregion

        #region Overrides

        public override string destinationUrlSuffix {
            get {
                return "/cta";
            }
        }

        protected override string EventType {
            get {
                return "CallToAction";
            }
        }

        #endregion
    }
}
