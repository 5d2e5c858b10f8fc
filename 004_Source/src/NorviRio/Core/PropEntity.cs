/*
 * Base for networked entities with a position and an angle. It keeps them in private fields,
 * copies them into the outgoing state in GetEntityState and back from the incoming state in
 * SetEntityState. Reset zeroes them together with VisualID before the base reset.
 */
using NorviRio.Core;
using NorviRio.Data;
using Neon.Core.Entities;
using Neon.Core.Server;
using Neon.Core.Utils;
using Newtonsoft.Json;

namespace NorviRio.Core
{
    /// <summary>
    /// PropEntity is a base class for any entities that have a visual
    /// representation and a position and angle.
    /// </summary>
    public abstract class PropEntity<T, U> : LogicalEntity<T, U>
        where T : PropEntity<T, U>, new()
        where U : PropEntityNetState, new()
    {
        private Vector2D _position;
        private float _angle;

        protected PropEntity() : base()
        {
        }

        public int VisualID { get; set; }

        /// <summary>
        /// Excluded from Json.NET serialization, unlike VisualID. Network sync reads and writes the
        /// backing fields, not these properties, so an override of the accessors does not change
        /// what is sent.
        /// </summary>
        [JsonIgnore]
        public virtual Vector2D Position { get { return _position; } set { _position = value; } }
        [JsonIgnore]
        public virtual float Angle { get { return _angle; } set { _angle = value; } }

        /// <summary>
        /// Subclasses return false to sync position and angle themselves; sending and receiving
        /// both check it, so the two sides stay matched.
        /// </summary>
        protected virtual bool AutoSerializePositionAngle => true;

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            var state = base.GetEntityState<StateType>(targetClient, isInitialState);

            if (AutoSerializePositionAngle)
            {
                state.PosX = _position.X;
                state.PosY = _position.Y;
                // Only the sent angle is wrapped; a received angle is stored as given.
                state.Angle = MathUtils.WrapAngle(_angle);
            }

            return state;
        }

        public override void SetEntityState(U state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

            if (AutoSerializePositionAngle)
            {
                _position.X = state.PosX;
                _position.Y = state.PosY;
                _angle = state.Angle;
            }
        }

        public override void Reset()
        {
            _position.X = 0;
            _position.Y = 0;
            _angle = 0;
            VisualID = 0;
            base.Reset();
        }
    }
}
