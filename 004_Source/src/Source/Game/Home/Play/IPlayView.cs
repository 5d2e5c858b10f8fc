/*
 * Declares a displayable play view that raises PlaylistSelected with a Playlist, accepts
 * PlaylistButton entries and can be parented to a Transform.
 */
using Source.Core.WebServices.Data;
using Source.Game.UI;
using UnityEngine;

namespace Source.Game.Home.Play
{
    public interface IPlayView : IDisplayable
    {
        event UIElementHandler<Playlist> PlaylistSelected;

        void SetParent(Transform parent);
        void AddPlaylist(PlaylistButton button);
    }
}
