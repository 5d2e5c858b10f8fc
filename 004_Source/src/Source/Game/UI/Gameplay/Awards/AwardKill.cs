/*
 * Pooled kill-notification line that counts how many times newer lines have pushed it down. Move
 * raises the counter, and once the line has reached the last allowed slot the next Move calls
 * Exit. Exit raises ExitFinished so the owner can return the line to the pool, and sets the
 * counter to -1 so that later Moves ignore it.
 */
using SYBEVAN.DependencyInjection.Factories;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class AwardKill : MonoPoolable
    {
        #region Delegates

        public delegate void ExitFinishedHandler( AwardKill awardMedal );

        #endregion

        #region Events

        public event ExitFinishedHandler ExitFinished;

        #endregion

        #region Fields

        [SerializeField] 
        int MaxNotifs = 3;
        [SerializeField] 
        private TextMeshProUGUI _description;
        [SerializeField] 
        private float _exitTime;

        /// <summary>
        /// Slot counter. 0 is the newest line, and -1 means the line has exited.
        /// </summary>
        private int _killQueue;

        #endregion

        #region Public API

        /// <summary>
        /// The slot counter starts at 0 for each new line, whatever the first argument is.
        /// </summary>
        public void Init( int killQueue, string text )
        {
            if( _description != null )
            {
                _description.text = text;
            }
            _killQueue = 0;
        }

        public void Exit()
        {
            ExitFinished?.Invoke( this );

            // Flag to indicate that this element should not be moved by other notifications. It
            // will automatically get removed later based on the delegate invoked above.
            _killQueue = -1;
        }

        /// <summary>
        /// With MaxNotifs = 3, a line goes 0 → 1 → 2, and the third Move after that finds 2 &gt;= 2
        /// and exits. At most three lines are counted as live at once.
        /// </summary>
        public void Move()
        {
            if( _killQueue >= MaxNotifs - 1 )
            {
                Exit();
            }
            else
            if( _killQueue >= 0 )
            {
                _killQueue++;
            }
        }
        #endregion
    }
}
