/*
 * Holds the VAST tracking URL list for one event type. Each subclass only names its VastEventType.
 * The shared constructor uses that value to pick the URL list from the ad's trackingUrlsByType
 * collection and logs the dispatch, and trackingUrls exposes that list.
 */
using Quarafen.Internal;
using System.Collections.Generic;

namespace Quarafen.Internal {
    public abstract class VastTrackingEvent : IVastEvent {
        /// <summary>
        /// Holds the list object taken from the collection, not a copy, so later changes to that
        /// list show through trackingUrls.
        /// </summary>
        List<string> _trackingUrls;

        public abstract VastEventType trackingEventType { get; }

        /// <summary>
        /// The abstract trackingEventType is read inside the base constructor. This works because
        /// each override returns a constant and needs no subclass state.
        /// </summary>
        public VastTrackingEvent(VastAdDataCollection vastAdData) { 
            _trackingUrls = vastAdData.trackingUrlsByType[trackingEventType];
            // The log line is written when the object is created, whether or not its URLs are ever
            // used.
            QuarafenLogger.LogDeveloper(string.Format("Dispatching VAST Event {0}", trackingEventType));
        }

        /// <summary>
        /// Returns the same list reference on every read.
        /// </summary>
        public List<string> trackingUrls {
            get {
                return _trackingUrls;
            }
        }
    }

    /// <summary>
    /// Each class below differs only in the VastEventType it returns, which selects its list in the
    /// base constructor.
    /// </summary>
    public class VastImpressionEvent : VastTrackingEvent {
        public VastImpressionEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.Impression;
            }
        }
    }

    public class VastClickTrackingEvent : VastTrackingEvent {
        public VastClickTrackingEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.ClickTracking;
            }
        }
    }

    public class VastErrorEvent : VastTrackingEvent {
        public VastErrorEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.Error;
            }
        }
    }

    public class VastCreativeViewEvent : VastTrackingEvent {
        public VastCreativeViewEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.CreativeView;
            }
        }
    }

    public class VastStartEvent : VastTrackingEvent {
        public VastStartEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.Start;
            }
        }
    }

    /// <summary>
    /// The midpoint and second-quartile events are separate types and read separate URL lists.
    /// </summary>
    public class VastMidPointEvent : VastTrackingEvent {
        public VastMidPointEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.Midpoint;
            }
        }
    }

    public class VastFirstQuartileEvent : VastTrackingEvent {
        public VastFirstQuartileEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.FirstQuartile;
            }
        }
    }

    public class VastSecondQuartileEvent : VastTrackingEvent {
        public VastSecondQuartileEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.SecondQuartile;
            }
        }
    }

    public class VastThirdQuartileEvent : VastTrackingEvent {
        public VastThirdQuartileEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.ThirdQuartile;
            }
        }
    }

    public class VastFourthQuartileEvent : VastTrackingEvent {
        public VastFourthQuartileEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.FourthQuartile;
            }
        }
    }

    public class VastCompleteEvent : VastTrackingEvent {
        public VastCompleteEvent(VastAdDataCollection vastAdData) : base(vastAdData) { }

        public override VastEventType trackingEventType {
            get {
                return VastEventType.Complete;
            }
        }
    }
}
