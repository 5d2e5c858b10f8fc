/*
 * After a room is joined, sends one game invite request with the queued friend IDs and the room
 * ID. On a successful response it fires FriendInvitedSignal for each ID and sets Invited. Leaving
 * the gameplay scene empties the list and clears the flag, so the next join does not resend them.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.ArmajetClientService;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using System;

namespace Source.Game.UI.InviteFriends
{
    public sealed class CustomGameInviteController : IInitialize, IDisposable
    {
        [Inject] PostJoinRoomSignal PostJoinRoomSignal { get; set; }
        [Inject] CustomGameContext CustomGameContext { get; set; }
        [Inject] IClientAPIService APIService { get; set; }
        [Inject] IArmajetClientService ClientService { get; set; }
        [Inject] FriendInvitedSignal FriendInvitedSignal { get; set; }
        [Inject] ISceneLoader SceneLoader { get; set; }

        public void Initialize()
        {
            PostJoinRoomSignal?.Register(OnPostJoinRoom);
            SceneLoader.SceneChanged += OnSceneChanged;
        }

        public void Dispose()
        {
            PostJoinRoomSignal?.UnRegister(OnPostJoinRoom);
            SceneLoader.SceneChanged -= OnSceneChanged;
        }

        private void OnPostJoinRoom()
        {
            // Invited is cleared before each attempt, so it reflects only the latest join.
            CustomGameContext.Invited = false;
            if (CustomGameContext != null && ClientService != null && APIService != null)
            {
                if (CustomGameContext.FriendsToInvite != null && CustomGameContext.FriendsToInvite.Length > 0)
                {
                    // Sends nothing when the list is null or empty.
                    APIService.GameInvite(CustomGameContext.FriendsToInvite, ClientService.RoomID, OnInvited);
                }
            }
        }

        /// <summary>
        /// Reads the list when the response arrives, so the signals cover whatever the list holds
        /// at that moment.
        /// </summary>
        private void OnInvited(Response response)
        {
            if(response.Success && CustomGameContext != null)
            {
                if (CustomGameContext.FriendsToInvite != null && CustomGameContext.FriendsToInvite.Length > 0)
                {
                    for (int i = 0; i < CustomGameContext.FriendsToInvite.Length; i++)
                    {
                        // Fires once per array entry, so an ID listed twice is announced twice.
                        FriendInvitedSignal?.Fire(CustomGameContext.FriendsToInvite[i]);
                    }
                    CustomGameContext.Invited = true;
                }
            }
        }

        private void OnSceneChanged(string oldScene, string newScene)
        {
            if (SceneNames.Gameplay == oldScene)
            {
                // Replaced with an empty array rather than null; both are skipped by the length
                // checks.
                CustomGameContext.FriendsToInvite = new int[0];
                CustomGameContext.Invited = false;
            }
        }
    }
}
