/*
 * Answers the tray's questions from the player cache, the static data and server time. It forwards
 * refresh, collect and skip to the client API with the caller's handler unchanged. The read
 * properties scan the cached directive array on every access, so they follow cache updates without
 * keeping any state. Dispose clears all four injected services; after that the properties return
 * false or 0. GetDirectiveData and the three server calls use DataService and API without a null
 * check, so they must not be called after Dispose.
 */
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;
using System;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// Read-only view over the player's assigned directives plus pass-through server calls to
    /// refresh, collect and skip them; Dispose drops every injected reference.
    /// </summary>
    public sealed class DirectivesTrayViewModel : IDirectivesTrayViewModel, IDisposable
    {
        #region injects

        [SYBEVAN.DependencyInjection.Inject] private IPlayerCache PlayerCache { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IClientAPIService API { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private IDataService DataService { get; set; }
        [SYBEVAN.DependencyInjection.Inject] private ServerTime ServerTime { get; set; }

        #endregion

        /// <summary>
        /// True when an active directive is complete and not yet collected.
        /// </summary>
        public bool IsActionable
        {
            get
            {
                AssignedDirectiveData[] directives = PlayerCache?.UserData?.Directives;
                if (directives == null)
                {
                    return false;
                }

                for (int i = 0; i < directives.Length; i++)
                {
                    AssignedDirectiveData directive = directives[i];
                    // All three conditions must hold, so a completed but inactive directive does
                    // not count.
                    if (directive != null && directive.IsActive && directive.IsComplete && !directive.IsCollected)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Seconds until the next skip is allowed, by server time; 0 once it is allowed or while
        /// server time is not known.
        /// </summary>
        public int TimeUntilNextSkip
        {
            get
            {
                // A missing profile gives 0, which is never later than a known server time, so the
                // result is 0. For example, a next skip at 1,000,120 with now at 1,000,000 gives
                // 120.
                long nextSkip = PlayerCache?.UserData?.Profile?.DateNextDirectiveSkip ?? 0;
                if (ServerTime != null && ServerTime.TryGetServerTime(out long now) && nextSkip > now)
                {
                    return (int)(nextSkip - now);
                }

                return 0;
            }
        }

        /// <summary>
        /// TimeUntilNextSkip is 0 whenever server time is unknown, so a skip is reported as allowed
        /// in that case too.
        /// </summary>
        public bool CanSkipDirective => TimeUntilNextSkip <= 0;

        public void Dispose()
        {
            PlayerCache = null;
            API = null;
            DataService = null;
            ServerTime = null;
        }

        public AssignedDirectiveData GetAssignedDirective(int difficulty)
        {
            AssignedDirectiveData[] directives = PlayerCache?.UserData?.Directives;
            if (directives != null)
            {
                for (int i = 0; i < directives.Length; i++)
                {
                    // The first directive with the given difficulty is returned. Any later
                    // directive with the same difficulty is never returned.
                    if (directives[i] != null && directives[i].Difficulty == difficulty)
                    {
                        return directives[i];
                    }
                }
            }

            return null;
        }

        public SYBEVAN.WebServices.Data.DirectiveData GetDirectiveData(int directiveID)
        {
            return DataService.GetDirectiveData(directiveID);
        }

        public void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse)
        {
            API.RefreshDirectives(onResponse);
        }

        public void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
        {
            API.CollectDirective(directiveID, onResponse);
        }

        public void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
        {
            API.SkipDirective(directiveID, onResponse);
        }
    }
}
