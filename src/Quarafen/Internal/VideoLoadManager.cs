/*
 * Runs video downloads through a BackgroundLoad and raises its results as events from Update.
 * Progress is polled from the loader while a load runs, completions are queued under a lock, and
 * errors set a flag, so subscribers are only called on the main thread. LoadFromUrl starts a load,
 * and the completion handler stops the loader before queuing the file location.
 */
using UnityEngine;
using System.Collections.Generic;
using Quarafen.Internal;

namespace Quarafen.Internal
{ 
    public class VideoLoadManager : DependentSingleton<VideoLoadManager>
    {
        public event VideoLoadProgressHandler OnVideoLoadProgress;
        public event VideoLoadCompleteHandler OnVideoLoadComplete;

        private List<string> _pendingVideoLoadCompleteEvents = new List<string>();

        public event GenericHandler OnVideoLoadError;

        private BackgroundLoad _loader;
        private bool loadInProgress = false;

        private bool _pendingVideoLoadError = false;

        void Awake()
        {
            _loader = new BackgroundLoad();
        }

        void Update()
        {
            if (loadInProgress)
            {
                // Progress is only reported strictly between 0 and 1, so the start and finished
                // states send no progress event.
                if (_loader.loadProgress > 0 &&
                    _loader.loadProgress < 1 &&
                    OnVideoLoadProgress != null)
                {
                    OnVideoLoadProgress(_loader.bytesReceived, _loader.totalBytesToReceive);
                }
            }

            // The loader adds completions from its own threads, so the list is locked.
            lock (_pendingVideoLoadCompleteEvents)
            {
                // At most one completion is raised per frame. The entry is removed even when there
                // is no subscriber, so it is dropped rather than kept.
                if (_pendingVideoLoadCompleteEvents.Count > 0)
                {
                    if (OnVideoLoadComplete != null)
                    {
                        OnVideoLoadComplete(_pendingVideoLoadCompleteEvents[0]);
                    }
                    _pendingVideoLoadCompleteEvents.RemoveAt(0);
                }
            }

            // Several errors before the next frame collapse into one event.
            if (_pendingVideoLoadError)
            {
                if (OnVideoLoadError != null)
                {
                    OnVideoLoadError();
                }
                _pendingVideoLoadError = false;
            }
        }

        public void LoadFromUrl(string videoUrl)
        {
            loadInProgress = true;

            _loader.StartLoad(videoUrl, HandleLoadComplete, HandleLoadError);
        }

        private void HandleLoadComplete(string fileLocation) 
        {
            loadInProgress = false;
            _loader.Stop();     // disconnect all async connections and event handlers
            lock (_pendingVideoLoadCompleteEvents)
            {
                _pendingVideoLoadCompleteEvents.Add(fileLocation);
            }
        }

        void HandleLoadError() 
        {
            loadInProgress = false;
            _pendingVideoLoadError = true;
        }
    }
}
