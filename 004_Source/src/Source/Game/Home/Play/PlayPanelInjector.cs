/*
 * Scene component that receives the play controller through the DelayInject attribute. In
 * DelayedInitialize it only checks that the controller was supplied and logs an error if not.
 */
using UnityEngine;
using SYBEVAN.DependencyInjection;

namespace Source.Game.Home.Play
{
    public sealed class PlayPanelInjector : SYBEVAN.SYBEVANBehaviour, IDelayedInitialize
    {
        private IPlayController _controller = null;

        [DelayInject]
        public IPlayController Controller
        {
            get => _controller;
            set => _controller = value;
        }

        public void DelayedInitialize()
        {
            if (_controller == null)
            {
                LogError("unable to inject controller!");
            }
        }
    }
}
