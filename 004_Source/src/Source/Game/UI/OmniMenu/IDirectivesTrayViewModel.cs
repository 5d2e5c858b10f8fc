/*
 * Contract for a view model of assigned directives, which are looked up by difficulty, with
 * directive details fetched by ID. Refresh, collect and skip each report through a ResponseHandler
 * of DirectiveResponse. CanSkipDirective and TimeUntilNextSkip tell callers whether a skip is
 * allowed and how long until the next one.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.OmniMenu
{
    public interface IDirectivesTrayViewModel
    {
        bool IsActionable { get; }
        bool CanSkipDirective { get; }
        int TimeUntilNextSkip { get; }

        AssignedDirectiveData GetAssignedDirective(int difficulty);

        SYBEVAN.WebServices.Data.DirectiveData GetDirectiveData(int directiveID);

        void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse);

        void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse);

        void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse);
    }
}
