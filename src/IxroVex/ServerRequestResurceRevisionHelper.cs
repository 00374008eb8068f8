using System;
using System.Collections.Generic;

namespace IxroVex
{
    /// <summary>
    /// Keeps, per server resource ("radio", "suggestion", "artist", "songHistory",
    /// "showsAndPodcats"), the newest revision loaded, the base path of the view it came from and
    /// whether the client has paused the resource's events. Answers and events older than the
    /// stored revision are refused.
    /// </summary>
    public class ServerRequestResurceRevisionHelper
    {
        private class ResourceState
        {
            public int Revision;
            public string BasePath;
            public bool Paused;
        }

        private readonly Dictionary<string, ResourceState> resources = new Dictionary<string, ResourceState>();
        private readonly bool acceptSameRevisionForResponses;
        private readonly object sync = new object();

        /// <param name="acceptSameRevisionForResponses">true: an answer with the revision already
        /// loaded is applied again (a refresh of the same revision); events always need at least
        /// the loaded revision.</param>
        public ServerRequestResurceRevisionHelper(bool acceptSameRevisionForResponses)
        {
            this.acceptSameRevisionForResponses = acceptSameRevisionForResponses;
        }

        private ResourceState get(string resource)
        {
            ResourceState state;
            if (!resources.TryGetValue(resource ?? string.Empty, out state))
            {
                state = new ResourceState();
                resources[resource ?? string.Empty] = state;
            }
            return state;
        }

        public int GetRevision(string resource)
        {
            lock (sync) { return get(resource).Revision; }
        }

        /// <summary>
        /// The base path of the view last loaded for the resource; empty before the first answer.
        /// </summary>
        public string GetBasePath(string resource)
        {
            lock (sync) { return get(resource).BasePath ?? string.Empty; }
        }

        public bool IsRevisionValid(string resource, int revision, bool isEvent = false)
        {
            lock (sync)
            {
                var current = get(resource).Revision;
                if (isEvent || acceptSameRevisionForResponses || current == 0)
                {
                    return revision >= current;
                }
                return revision > current;
            }
        }

        /// <summary>
        /// Stores revision and base path of an applied answer.
        /// </summary>
        public void UpdateRevision(RadioViewServerResponse response, bool isRefresh)
        {
            if (response == null)
            {
                return;
            }
            lock (sync)
            {
                var state = get(response.Resource);
                if (response.Revision >= state.Revision)
                {
                    state.Revision = response.Revision;
                }
                if (!string.IsNullOrEmpty(response.BasePath))
                {
                    state.BasePath = response.BasePath;
                }
            }
        }

        /// <summary>
        /// A new session counts its revisions from the start again; base paths stay.
        /// </summary>
        public void ResetRevisions()
        {
            lock (sync)
            {
                foreach (var state in resources.Values)
                {
                    state.Revision = 0;
                }
            }
        }

        /// <summary>
        /// Returns true only when the resource was running, so the server is told once.
        /// </summary>
        public bool PauseResource(string resource)
        {
            lock (sync)
            {
                var state = get(resource);
                if (state.Paused)
                {
                    return false;
                }
                state.Paused = true;
                return true;
            }
        }

        /// <summary>
        /// Returns true only when the resource was paused, so the server is told once.
        /// </summary>
        public bool ResumeResource(string resource)
        {
            lock (sync)
            {
                var state = get(resource);
                if (!state.Paused)
                {
                    return false;
                }
                state.Paused = false;
                return true;
            }
        }

        public bool IsPaused(string resource)
        {
            lock (sync) { return get(resource).Paused; }
        }
    }
}
