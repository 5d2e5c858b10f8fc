/*
 * Stores per-user alert preferences as a map from AlertType to a list of ids, serialized under the
 * JSON key "alerts". The query and remove methods accept a missing type or a null list, while
 * AddAlert and GetAlertList create the list when it is needed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Source.Core.Caches
{
	[System.Serializable]
	public sealed class RemoteUserPreferences
	{
		[JsonProperty( "alerts" )] public Dictionary<AlertType, List<int>> Alerts { get; set; }

		public RemoteUserPreferences()
		{
			Alerts = new Dictionary<AlertType, List<int>>();
		}

		#region Public Methods

		public List<int> GetAlertList( AlertType type )
		{
			// Reading an unseen type inserts an empty list, so this call also changes Alerts. An
			// existing null entry is returned unchanged.
			if ( !Alerts.ContainsKey( type ) )
			{
				Alerts.Add( type, new List<int>() );
			}

			return Alerts[type];
		}

		public bool ContainsAlert( AlertType type, int id )
		{
			return Alerts.ContainsKey( type ) && Alerts[type] != null && Alerts[type].Contains( id );
		}

		public void AddAlert( AlertType type, int id )
		{
			if ( !Alerts.ContainsKey( type ) || Alerts[type] == null )
			{
				Alerts[type] = new List<int>();
			}

			var alertList = Alerts[type];
			// Each id is kept at most once per type, so adding a duplicate does nothing.
			if ( !alertList.Contains( id ) )
			{
				alertList.Add( id );
			}
		}

		public void RemoveAlert( AlertType type, int id )
		{
			if ( Alerts.ContainsKey( type ) && Alerts[type] != null )
			{
				var alertList = Alerts[type];
				alertList.Remove( id );
			}
		}

		public bool HasAnyAlertsOfType( AlertType type )
		{
			return Alerts.ContainsKey( type ) && Alerts[type]?.Count > 0; 
		}

		#endregion //Public Methods
	}
}
