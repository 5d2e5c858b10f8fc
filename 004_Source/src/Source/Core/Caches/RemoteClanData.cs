/*
 * Holds one cached clan record with its last-updated time and, when a member list was supplied,
 * the set of member user IDs. Both SetClan overloads replace the clan, its full flag and the
 * timestamp. Only the overload given a non-null member array rebuilds Members and sets
 * HasMemberList.
 */
using System.Collections.Generic;
using Source.Core.WebServices.Data;
using Newtonsoft.Json;

namespace Source.Core.Caches
{
	public sealed class RemoteClanData
	{
		public RemoteClanData()
		{
			Members = new HashSet<int>();
		}

		/// <summary>
		/// LastUpdatedTime will be set to 0, marking the cached data as stale.
		/// </summary>
		public void ForceStale()
		{
			LastUpdatedTime = 0;
		}

		public bool IsFullClan { get; private set; }

		public bool HasMemberList { get; private set; }

		public ClanData Clan { get; private set; }

		public HashSet<int> Members { get; private set; }

		public long LastUpdatedTime { get; private set; }

		public void SetClan( ClanData clan, bool isFullClan, long updateTime, ProfileData[] members )
		{
			Clan = clan;
			IsFullClan = isFullClan;
			LastUpdatedTime = updateTime;

			// A null members array leaves the earlier Members set and HasMemberList as they were,
			// so a refresh without a roster keeps a previously loaded one.
			if ( members != null )
			{
				HasMemberList = true;
				Members = new HashSet<int>();
				for ( int i = 0; i < members.Length; i++ )
				{
					Members.Add( members[i].UserID );
				}
			}
		}

		public void SetClan( ClanData clan, bool isFullClan, long updateTime )
		{
			Clan = clan;
			IsFullClan = isFullClan;
			LastUpdatedTime = updateTime;
		}
	}
}
