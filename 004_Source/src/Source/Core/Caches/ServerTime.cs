/*
 * Estimates the current server unix time by recording Unity's realtime clock whenever a server
 * timestamp is set, then adding the real seconds elapsed since.
 */
using UnityEngine;

namespace Source.Core.Caches
{
	public sealed class ServerTime
	{
		private long _serverTimestamp;
		private float _gameTimestamp;

		/// <summary>
		/// Gets/Sets the current unix time from the server
		/// </summary>
		public long ServerTimestamp
		{
			get => _serverTimestamp;
			set
			{
				_serverTimestamp = value;
				_gameTimestamp = Time.realtimeSinceStartup;
			}
		}

		public bool TryGetServerTime( out long unixTime )
		{
			// Zero means no timestamp has been received. Example: set to 1000 at realtime 5.0,
			// then read at 12.7, gives 1000 + (long)7.7 = 1007.
			if ( _serverTimestamp != 0 )
			{
				var delta = Time.realtimeSinceStartup - _gameTimestamp;
				unixTime = _serverTimestamp + (long)delta;
				return true;
			}
			unixTime = 0;
			return false;
		}
	}
}
