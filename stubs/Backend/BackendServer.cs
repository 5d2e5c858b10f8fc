// Stand-in for the game's web backend (not rebuilt here): an HTTP server on 127.0.0.1 that answers the client's and the match server's routes from the request and an in-memory store; purchases with money answer unpaid, bundles bought with the game's own gold or paragon are sold.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
	public sealed class BackendServer : IDisposable
	{
		private const int PaymentRequired = 402;
		private const string RoomCodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

		private readonly HttpListener _listener = new HttpListener();
		private readonly JObject _staticData;
		private readonly string _staticHash;
		private Thread _thread;
		private volatile bool _running;
		private IPEndPoint _gameServer;
		private NetcodeIO.NET.TokenFactory _tokenFactory;

		public BackendStore Store { get; } = new BackendStore();

		/// <summary>The folder served as the CDN under /cdn/ (asset bundles by platform).</summary>
		public string ContentFolder { get; set; }
		public int Port { get; }
		public string URL => "http://127.0.0.1:" + Port;
		/// <summary>The notification stand-in that takes the events the routes cause (POST /notify); none are sent while unset.</summary>
		public string NotificationURL { get; set; }
		private static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();

		/// <summary>Each request as "METHOD path", in the order they came.</summary>
		public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

		/// <summary>Starts serving on 127.0.0.1:port (0 picks a free port) the static data read from the given JSON file.</summary>
		public BackendServer(int port, string staticDataFile)
		{
			string staticText = staticDataFile != null && File.Exists(staticDataFile) ? File.ReadAllText(staticDataFile) : "{}";
			_staticData = JObject.Parse(staticText);
			using (SHA1 sha = SHA1.Create())
			{
				_staticHash = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(staticText))).ToLowerInvariant();
			}
			Port = port > 0 ? port : FreePort();
			_listener.Prefixes.Add(URL + "/");
		}

		public void Start()
		{
			_listener.Start();
			_running = true;
			_thread = new Thread(Serve) { IsBackground = true, Name = "Backend" };
			_thread.Start();
		}

		public void Dispose()
		{
			_running = false;
			try { _listener.Stop(); } catch (ObjectDisposedException) { }
			_listener.Close();
			_thread?.Join(2000);
		}

		private static int FreePort()
		{
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private void Serve()
		{
			while (_running)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			int status = 200;
			JObject answer;
			try
			{
				string body;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
				JObject request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
				string path = context.Request.Url.AbsolutePath;
				// The client may put the API version after "/api": both forms are one route.
				path = Regex.Replace(path, "^/api/v[0-9]+/", "/api/");
				if (path.StartsWith("/cdn/"))
				{
					ServeContent(context, path.Substring("/cdn/".Length));
					return;
				}
				string jwt = context.Request.Headers["Authorization"];
				lock (Store.Lock)
				{
					Requests.Enqueue(context.Request.HttpMethod + " " + path);
					answer = Route(context.Request.HttpMethod, path, request, jwt != null && jwt.StartsWith("jwt ") ? jwt.Substring(4) : null, ref status);
				}
			}
			catch (JsonException e)
			{
				status = 400;
				answer = Error("Malformed request: " + e.Message);
			}
			catch (Exception e)
			{
				status = 500;
				answer = Error(e.Message);
			}

			byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The client went away.
			}
		}

		/// <summary>
		/// The CDN: files of the content folder, by their path under it.
		/// </summary>
		private void ServeContent(HttpListenerContext context, string relativePath)
		{
			Requests.Enqueue(context.Request.HttpMethod + " /cdn/" + relativePath);
			string file = ContentFolder != null ? Path.GetFullPath(Path.Combine(ContentFolder, Uri.UnescapeDataString(relativePath))) : null;
			bool found = file != null && file.StartsWith(Path.GetFullPath(ContentFolder)) && File.Exists(file);
			byte[] bytes = found ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("Not found");
			try
			{
				context.Response.StatusCode = found ? 200 : 404;
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The client went away.
			}
		}

		#region Answers
		private static JObject Ok(JToken data = null, JObject extra = null)
		{
			var answer = new JObject { ["success"] = true };
			if (data != null) answer["data"] = data;
			if (extra != null) answer.Merge(extra);
			return answer;
		}

		/// <summary>The row of a static-data table with the given ID, or null.</summary>
		private JToken StaticRow(string table, int id) => (_staticData[table] as JArray)?.FirstOrDefault(r => r.Value<int>("id") == id);

		private static JObject Error(string message, int platformCode = 0)
		{
			return new JObject { ["success"] = false, ["error"] = new JObject { ["message"] = message, ["platform_code"] = platformCode } };
		}

		private static JObject Inventory(params (string path, JToken amount)[] updates)
		{
			return new JObject { ["inventory"] = new JArray(updates.Select(u => new JObject { ["path"] = u.path, ["amount"] = u.amount })) };
		}

		private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		private static JObject InboxMessage(string type, JObject user, JObject clan = null)
		{
			var message = new JObject { ["id"] = Guid.NewGuid().ToString("N"), ["type"] = type, ["created"] = Now(), ["user"] = user.DeepClone() };
			if (clan != null) message["clan"] = ClanOnly(clan);
			return message;
		}
		#endregion

		/// <summary>Hands an event to the notification stand-in for the user's channel; the route does not wait for it.</summary>
		private void Notify(BackendUser to, string eventName, JObject payload)
		{
			if (NotificationURL == null) return;
			var notification = new JObject { ["channel"] = "user-" + to.UserID, ["event"] = eventName, ["data"] = payload, ["userId"] = to.UserID };
			Http.PostAsync(NotificationURL + "/notify", new System.Net.Http.StringContent(notification.ToString(Formatting.None), Encoding.UTF8, "application/json"))
				.ContinueWith(sent => sent.Exception, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
		}

		private JObject Route(string method, string path, JObject request, string jwt, ref int status)
		{
			JObject data = request["data"] as JObject ?? new JObject();
			Match m;

			switch (path)
			{
				case "/api/static/data":
				{
					var staticData = (JObject)_staticData.DeepClone();
					staticData["hash"] = _staticHash;
					staticData["cached"] = data.Value<string>("hash") == _staticHash;
					return Ok(staticData);
				}
				case "/api/cdn/get-url":
					return Ok(new JObject { ["cdn_url"] = _staticData.Value<string>("cdn_url") ?? string.Empty, ["cdn_port"] = string.Empty });
				case "/api/account/access":
					return AccountAccess(data, ref status);
				case "/api/account/check-platform":
				case "/api/account/switch":
					return Ok(new JObject { ["account_status"] = "Current", ["requires_midator_id"] = false });
				case "/api/account/login":
				case "/api/account/register":
				{
					string midatorID = data.Value<string>("midator_id");
					if (string.IsNullOrEmpty(midatorID)) { status = 400; return Error("An ID is required."); }
					if (path.EndsWith("login") && Store.FindByMidator(midatorID) == null) { status = 404; return Error("No account has this ID."); }
					Store.PendingCodes[midatorID] = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
					return Ok(new JObject { ["midator_id"] = midatorID, ["code_sent"] = true });
				}
				case "/api/account/verify":
				{
					string midatorID = data.Value<string>("midator_id");
					bool known = midatorID != null && Store.PendingCodes.TryGetValue(midatorID, out string code);
					bool valid = known && Store.PendingCodes[midatorID] == data.Value<string>("midator_code");
					if (!valid) return Ok(new JObject { ["code_expired"] = !known, ["code_invalid"] = known });
					Store.PendingCodes.Remove(midatorID);
					BackendUser user = Store.FindByMidator(midatorID) ?? Store.CreateUser(data.Value<string>("device_id"), midatorID, _staticData);
					user.MidatorToken = Guid.NewGuid().ToString("N");
					return Ok(new JObject { ["code_expired"] = false, ["code_invalid"] = false, ["midator_id"] = midatorID, ["midator_token"] = user.MidatorToken });
				}
				case "/api/account/logout":
				{
					BackendUser user = Store.FindByMidator(data.Value<string>("midator_id"));
					if (user != null) user.MidatorToken = null;
					return Ok(new JObject { ["logged_out"] = user != null });
				}
			}

			if (path.StartsWith("/purchase/"))
			{
				// Purchases with money: this stand-in takes no payment, so none is ever paid.
				status = PaymentRequired;
				return Error("Payment required: purchases are not available.", PaymentRequired);
			}

			if (path.StartsWith("/api/server/"))
			{
				return ServerRoute(path, request, data);
			}

			BackendUser me = Store.Authenticate(request["auth"]) ?? (jwt != null ? Store.FindByJWT(jwt) : null);
			if (me == null)
			{
				status = 401;
				return Error("Invalid credentials.");
			}
			JObject profile = me.Profile;

			switch (path)
			{
				case "/api/user/initialize":
				case "/api/user/resume":
					return Ok(me.Data);
				case "/api/user/edit/loadout":
				{
					int id = data.Value<int>("id");
					JObject loadout = me.Data["loadouts"].OfType<JObject>().FirstOrDefault(l => l.Value<int>("id") == id);
					if (loadout == null) { status = 404; return Error("No such loadout."); }
					// A slot sent as 0 is left as it is: the armory sends only the slot it edits.
					if (data.Value<int>("primary_id") != 0) loadout["primary_id"] = data.Value<int>("primary_id");
					if (data.Value<int>("secondary_id") != 0) loadout["secondary_id"] = data.Value<int>("secondary_id");
					return Ok(new JObject { ["loadout_id"] = id, ["primary_id"] = loadout["primary_id"], ["secondary_id"] = loadout["secondary_id"] });
				}
				case "/api/user/edit/perk":
					profile["perk_id"] = data.Value<int>("perk_id");
					return Ok(new JObject { ["perk_id"] = profile["perk_id"] });
				case "/api/user/edit/avatar":
					profile["avatar_id"] = data.Value<int>("avatar_id");
					return Ok(new JObject { ["avatar_id"] = profile["avatar_id"] });
				case "/api/user/edit/badge":
					profile["badge_id"] = data.Value<int>("badge_id");
					return Ok(new JObject { ["badge_id"] = profile["badge_id"] });
				case "/api/user/edit/alias":
				{
					string alias = data.Value<string>("alias");
					if (string.IsNullOrWhiteSpace(alias)) { status = 400; return Error("An alias is required."); }
					profile["alias"] = alias;
					profile["need_new_alias"] = false;
					return Ok(new JObject { ["alias"] = alias, ["bad_word"] = false });
				}
				case "/api/user/bounty/unlock":
				case "/api/user/bounty/collect":
				case "/api/user/bounty/collect-with-currency":
				{
					int slotID = data.Value<int>("slot_id");
					int index = me.Data["bounty_slots"].Select((s, i) => (s, i)).Where(x => x.s.Value<int>("slot_id") == slotID).Select(x => x.i).DefaultIfEmpty(-1).First();
					if (index < 0) { status = 404; return Error("No bounty in this slot."); }
					// Inventory paths name array elements by their ID in parentheses, as the client's cache reads them.
					JToken slot = me.Data["bounty_slots"][index];
					JToken pack = StaticRow("packs", slot.Value<int>("pack_id"));
					if (path.EndsWith("unlock"))
					{
						long readyBy = Now() + (pack?.Value<int>("open_time_in_minutes") ?? 0) * 60L;
						slot["is_unlocking"] = true;
						slot["ready_by"] = readyBy;
						return Ok(null, Inventory(($"bounty_slots({slotID}).is_unlocking", true), ($"bounty_slots({slotID}).ready_by", readyBy)));
					}
					var opened = new List<(string, JToken)> { ($"bounty_slots({slotID}).is_full", false), ($"bounty_slots({slotID}).is_unlocking", false) };
					if (path.EndsWith("currency"))
					{
						// Opening now costs the pack's paragon for each interval (or part of one) of its time left.
						long secondsLeft = Math.Min((pack?.Value<int>("open_time_in_minutes") ?? 0) * 60L, slot.Value<bool>("is_unlocking") ? Math.Max(0, slot.Value<long>("ready_by") - Now()) : long.MaxValue);
						long interval = (pack?.Value<int>("minutes_per_interval") ?? 0) * 60L;
						int cost = interval == 0 ? 0 : (int)((secondsLeft + interval - 1) / interval) * (pack?.Value<int>("cost_per_interval") ?? 0);
						if (profile.Value<int>("paragon") < cost) { status = 400; return Error("Not enough paragon.", 1001); }
						profile["paragon"] = profile.Value<int>("paragon") - cost;
						opened.Add(("profile.paragon", profile["paragon"]));
					}
					slot["is_full"] = false;
					slot["is_unlocking"] = false;
					// The box holds a blueprint of the first weapon type of the static data.
					JToken weaponType = (_staticData["weapontypes"] as JArray)?.FirstOrDefault();
					if (weaponType != null)
					{
						int typeID = weaponType.Value<int>("id");
						var owned = (JArray)me.Data["weapon_types"];
						JToken entry = owned.FirstOrDefault(t => t.Value<int>("id") == typeID);
						if (entry == null) owned.Add(entry = new JObject { ["id"] = typeID, ["blueprints_collected"] = 0 });
						entry["blueprints_collected"] = entry.Value<int>("blueprints_collected") + 1;
						opened.Insert(0, ($"weapon_types({typeID}).blueprints_collected", entry["blueprints_collected"]));
					}
					return Ok(null, Inventory(opened.ToArray()));
				}
				case "/api/user/directive/collect":
				case "/api/user/directive/skip":
				{
					int directiveID = data.Value<int>("directive_id");
					var directives = (JArray)me.Data["directives"];
					JToken directive = directives.FirstOrDefault(d => d.Value<int>("id") == directiveID);
					if (directive == null) { status = 404; return Error("No such directive."); }
					directive.Remove();
					if (path.EndsWith("skip")) return Ok(null, Inventory(($"directives({directiveID}).is_active", false)));
					// Collecting gives the gold that the directive's row names for its difficulty.
					JToken row = StaticRow("directives", directiveID);
					profile["gold"] = profile.Value<int>("gold") + (row?.Value<int?>("reward_gold" + directive.Value<int>("difficulty")) ?? 0);
					return Ok(null, Inventory(("profile.gold", profile["gold"]), ($"directives({directiveID}).is_collected", true)));
				}
				case "/api/user/challenge/collect":
				{
					// Each level reached since the last collect gives the row's gold, times its multiplier per level above
					// the first; collecting the last level also gives the row's badge.
					int challengeID = data.Value<int>("id");
					JToken challenge = me.Data["challenges"].FirstOrDefault(c => c.Value<int>("id") == challengeID);
					JToken row = StaticRow("challenges", challengeID);
					if (challenge == null || row == null) { status = 404; return Error("No such challenge."); }
					int collected = challenge.Value<int>("last_level_collected"), level = challenge.Value<int>("current_level");
					profile["gold"] = profile.Value<int>("gold") + Enumerable.Range(collected + 1, Math.Max(0, level - collected)).Sum(l => (int)(row.Value<int>("reward_gold") * Math.Pow(row.Value<double>("reward_multiplier"), l - 1)));
					challenge["last_level_collected"] = level;
					var updates = new List<(string, JToken)> { ("profile.gold", profile["gold"]), ($"challenges({challengeID}).last_level_collected", level) };
					int badgeID = row.Value<int>("reward_badge_id");
					if (badgeID != 0 && level >= row.Value<int>("levels"))
					{
						var badges = (JArray)me.Data["badges"];
						JToken badge = badges.FirstOrDefault(b => b.Value<int>("id") == badgeID);
						if (badge == null) badges.Add(badge = new JObject { ["id"] = badgeID });
						badge["is_owned"] = true;
						updates.Add(($"badges({badgeID}).is_owned", true));
					}
					return Ok(null, Inventory(updates.ToArray()));
				}
				case "/api/user/directive/refresh":
				case "/api/user/chroma":
					return Ok(null, Inventory());
				case "/api/user/rewards":
					return Ok(new JObject { ["items"] = new JArray(), ["inventory"] = new JArray() });
				case "/api/leaderboard/current-season":
				{
					var users = Store.Users.Values.OrderByDescending(u => u.Profile.Value<int>("valor")).Select((u, i) => new JObject
					{
						["rank"] = i + 1, ["valor"] = u.Profile["valor"], ["user_id"] = u.UserID, ["clan_id"] = u.Profile["clan_id"],
						["alias"] = u.Profile["alias"], ["level_id"] = u.Profile["level_id"], ["badge_id"] = u.Profile["badge_id"], ["avatar_id"] = u.Profile["avatar_id"]
					});
					return Ok(new JObject { ["valor"] = profile["valor"], ["season"] = new JObject { ["id"] = 1, ["name"] = "Season 1" }, ["users"] = new JArray(users), ["clans"] = new JArray() });
				}
				case "/api/user/search":
				{
					string alias = data.Value<string>("alias") ?? string.Empty;
					var found = Store.Users.Values.Where(u => u.Profile.Value<string>("alias").IndexOf(alias, StringComparison.OrdinalIgnoreCase) >= 0)
						.Select(u => new JObject { ["alias"] = u.Profile["alias"], ["user"] = u.Profile.DeepClone() });
					return Ok(new JArray(found));
				}
				case "/api/user/store/get":
					return Ok(null, new JObject { ["store_slots"] = me.Data["store_slots"], ["inventory"] = new JArray() });
				case "/api/user/purchase/with-game-currency":
					return PurchaseWithGameCurrency(me, data, ref status);
				case "/api/user/purchase/redeem":
					status = PaymentRequired;
					return Error("Payment required: purchases are not available.", PaymentRequired);
				case "/api/user/register-notification-token":
					return Ok();
				case "/api/user/equip":
				{
					var updates = new List<(string, JToken)>();
					foreach (JToken item in request["data"] as JArray ?? new JArray())
					{
						string field = item.Value<int>("item_type_id") == 12 ? "jet_id" : item.Value<int>("item_type_id") == 11 ? "avatar_skin_id" : "avatar_id";
						profile[field] = item["item_id"];
						updates.Add(("profile." + field, item["item_id"]));
					}
					return Ok(null, Inventory(updates.ToArray()));
				}
				case "/api/user/save-preferences":
					me.Data["preferences"] = request["data"];
					return Ok();
				case "/api/friend/upload":
					return Ok();
				case "/api/friend/game/invite":
					foreach (JToken friendID in data["friend_ids"] ?? new JArray())
					{
						if (Store.Users.TryGetValue((int)friendID, out BackendUser friend)) Notify(friend, "game-invite-received", InboxMessage("game-invite-received", profile));
					}
					return Ok();
				case "/api/clan/search":
				{
					string name = data.Value<string>("clan_name") ?? string.Empty;
					return Ok(new JObject { ["clans"] = new JArray(Store.Clans.Values.Where(c => c.Value<string>("name").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).Select(ClanOnly)) });
				}
				case "/api/clan/get-suggested":
					return Ok(new JObject { ["clans"] = new JArray(Store.Clans.Values.Select(ClanOnly)) });
				case "/api/clan/create":
				{
					if (profile.Value<int>("clan_id") != 0) { status = 400; return Error("You are already in a clan."); }
					JObject clan = Store.CreateClan(data, me);
					clan["owner_id"] = me.UserID;
					profile["clan_id"] = clan["clan_id"];
					me.Data["clan"] = ClanWithMembers(clan);
					return Ok(new JObject { ["clan"] = ClanWithMembers(clan) }, Inventory(("profile.clan_id", clan["clan_id"])));
				}
				case "/api/clan/edit":
				case "/api/clan/edit-name":
				{
					if (!Store.Clans.TryGetValue(data.Value<int>("clan_id"), out JObject clan) || clan.Value<int>("owner_id") != me.UserID) { status = 403; return Error("You do not lead this clan."); }
					foreach (var field in data.Properties().Where(p => p.Name != "clan_id")) clan[field.Name] = field.Value;
					me.Data["clan"] = ClanWithMembers(clan);
					return path.EndsWith("edit-name") ? Ok(new JObject { ["clan"] = ClanWithMembers(clan) }, Inventory()) : Ok(new JObject { ["clan"] = ClanWithMembers(clan) });
				}
				case "/api/clan/leave":
				{
					if (Store.Clans.TryGetValue(profile.Value<int>("clan_id"), out JObject clan))
					{
						((JArray)clan["members"]).Where(t => (int)t == me.UserID).ToList().ForEach(t => t.Remove());
						var left = new JObject { ["id"] = Guid.NewGuid().ToString("N"), ["type"] = "member-left", ["created"] = Now(), ["user_id"] = me.UserID };
						foreach (JToken memberID in clan["members"].Append(me.UserID)) Notify(Store.Users[(int)memberID], "member-left", left);
					}
					profile["clan_id"] = 0;
					me.Data["clan"] = null;
					return Ok();
				}
			}

			if ((m = Regex.Match(path, "^/api/user/([0-9]+)/data$")).Success)
			{
				if (!Store.Users.TryGetValue(int.Parse(m.Groups[1].Value), out BackendUser other)) { status = 404; return Error("No such user."); }
				return Ok(new JObject { ["profile"] = other.Profile.DeepClone() });
			}
			if ((m = Regex.Match(path, "^/api/friend/([0-9]+)/(add|remove|request/accept|request/deny)$")).Success)
			{
				if (!Store.Users.TryGetValue(int.Parse(m.Groups[1].Value), out BackendUser other) || other == me) { status = 404; return Error("No such user."); }
				switch (m.Groups[2].Value)
				{
					case "add":
						if (me.Friends.Contains(other.UserID)) { status = 400; return Error("You are already friends."); }
						other.FriendRequestsFrom.Add(me.UserID);
						JObject friendRequest = InboxMessage("friend-request-received", profile);
						((JArray)other.Data["inbox"]).Add(friendRequest);
						Notify(other, "friend-request-received", friendRequest);
						Notify(me, "friend-request-sent", InboxMessage("friend-request-sent", other.Profile));
						break;
					case "request/accept":
						if (!me.FriendRequestsFrom.Remove(other.UserID)) { status = 404; return Error("No friend request from this user."); }
						me.Friends.Add(other.UserID);
						other.Friends.Add(me.UserID);
						((JArray)me.Data["friends"]).Add(other.Profile.DeepClone());
						((JArray)other.Data["friends"]).Add(profile.DeepClone());
						Notify(other, "friend-request-accepted", InboxMessage("friend-request-accepted", profile));
						break;
					case "request/deny":
						if (!me.FriendRequestsFrom.Remove(other.UserID)) { status = 404; return Error("No friend request from this user."); }
						break;
					case "remove":
						if (!me.Friends.Remove(other.UserID)) { status = 404; return Error("You are not friends."); }
						other.Friends.Remove(me.UserID);
						me.Data["friends"].Where(f => f.Value<int>("user_id") == other.UserID).ToList().ForEach(f => f.Remove());
						other.Data["friends"].Where(f => f.Value<int>("user_id") == me.UserID).ToList().ForEach(f => f.Remove());
						Notify(other, "friend-removed", new JObject { ["id"] = Guid.NewGuid().ToString("N"), ["type"] = "friend-removed", ["created"] = Now(), ["user_id"] = me.UserID });
						break;
				}
				return Ok(new JObject { ["friend_id"] = other.UserID, ["profile"] = other.Profile.DeepClone() });
			}
			if ((m = Regex.Match(path, "^/api/clan/([0-9]+)/(data|join|accept-invite|deny-invite)$")).Success)
			{
				if (!Store.Clans.TryGetValue(int.Parse(m.Groups[1].Value), out JObject clan)) { status = 404; return Error("No such clan."); }
				if (m.Groups[2].Value == "data") return Ok(ClanWithMembers(clan));
				if (m.Groups[2].Value == "deny-invite") return Ok();
				if (profile.Value<int>("clan_id") != 0) { status = 400; return Error("You are already in a clan."); }
				((JArray)clan["members"]).Add(me.UserID);
				profile["clan_id"] = clan["clan_id"];
				me.Data["clan"] = ClanWithMembers(clan);
				foreach (JToken memberID in clan["members"])
				{
					Notify(Store.Users[(int)memberID], "member-joined", InboxMessage("member-joined", profile, clan));
				}
				return Ok(null, Inventory(("profile.clan_id", clan["clan_id"])));
			}
			if ((m = Regex.Match(path, "^/api/clan/members/([0-9]+)/(accept|deny|remove|invite)$")).Success)
			{
				if (!Store.Clans.TryGetValue(profile.Value<int>("clan_id"), out JObject clan) || clan.Value<int>("owner_id") != me.UserID) { status = 403; return Error("You do not lead a clan."); }
				if (!Store.Users.TryGetValue(int.Parse(m.Groups[1].Value), out BackendUser other)) { status = 404; return Error("No such user."); }
				if (m.Groups[2].Value == "remove")
				{
					((JArray)clan["members"]).Where(t => (int)t == other.UserID).ToList().ForEach(t => t.Remove());
					other.Profile["clan_id"] = 0;
				}
				else if (m.Groups[2].Value == "accept" && other.Profile.Value<int>("clan_id") == 0)
				{
					((JArray)clan["members"]).Add(other.UserID);
					other.Profile["clan_id"] = clan["clan_id"];
					Notify(other, "member-request-accepted", InboxMessage("member-request-accepted", profile, clan));
				}
				else if (m.Groups[2].Value == "invite")
				{
					JObject invite = InboxMessage("clan-invite-received", profile, clan);
					((JArray)other.Data["inbox"]).Add(invite);
					Notify(other, "clan-invite-received", invite);
				}
				return Ok();
			}
			if ((m = Regex.Match(path, "^/api/user/weapons/([0-9]+)/(craft|recycle)$")).Success)
			{
				return ModifyWeapon(me, int.Parse(m.Groups[1].Value), m.Groups[2].Value == "craft", ref status);
			}
			if (path == "/api/game/search")
			{
				return Ok(new JArray(Store.Rooms.Values));
			}
			if (path == "/api/game/join" || path == "/api/game/create")
			{
				if (_gameServer == null)
				{
					status = 503;
					return Error("No game server is available.");
				}
				int roomID = -1;
				if (data["room_id"] != null) roomID = data.Value<int>("room_id");
				else if (data["room_code"] != null)
				{
					JObject room = Store.Rooms.Values.FirstOrDefault(r => string.Equals(r.Value<string>("room_code"), data.Value<string>("room_code"), StringComparison.OrdinalIgnoreCase));
					if (room == null) { status = 404; return Error("No game has this room code."); }
					roomID = room.Value<int>("room_id");
				}
				return Ok(Convert.ToBase64String(ConnectToken(me, path.EndsWith("create") ? -2 : roomID, path.EndsWith("create") ? data : null)));
			}

			status = 404;
			return Error("No route " + method + " " + path);
		}

		/// <summary>
		/// The match server that game requests send players to, with the protocol and key its
		/// connect tokens are made with. Until one is set, game requests answer that none is available.
		/// </summary>
		public void SetGameServer(IPEndPoint endpoint, ulong protocolID, byte[] privateKey)
		{
			_gameServer = endpoint;
			_tokenFactory = new NetcodeIO.NET.TokenFactory(protocolID, privateKey);
		}

		/// <summary>
		/// A connect token whose user data the match server reads in this order: user ID, token
		/// length and bytes, a game mode preference, the room ID (-1 any, -2 a new custom game
		/// followed by its mode, map, size, privacy and spectators).
		/// </summary>
		private byte[] ConnectToken(BackendUser user, int roomID, JObject custom)
		{
			var userData = new byte[256];
			using (var writer = NetcodeIO.NET.Utils.IO.ByteArrayReaderWriter.Get(userData))
			{
				byte[] token = Encoding.UTF8.GetBytes(user.Token);
				writer.Write(user.UserID);
				writer.Write(token.Length);
				writer.Write(token);
				writer.Write((ushort)0);
				writer.Write(roomID);
				if (custom != null)
				{
					writer.Write((byte)custom.Value<int>("game_mode_id"));
					writer.Write((byte)custom.Value<int>("map_id"));
					writer.Write((byte)custom.Value<int>("max_players"));
					writer.Write((byte)(custom.Value<bool>("is_private") ? 1 : 0));
					writer.Write((byte)(custom.Value<bool>("allow_spectators") ? 1 : 0));
				}
			}
			return _tokenFactory.GenerateConnectToken(new[] { _gameServer }, -1, 10, (ulong)user.UserID, (ulong)user.UserID, userData);
		}

		/// <summary>
		/// Crafting takes the recipe's weapons and currencies and gives one of the weapon; recycling
		/// takes one of the weapon and the recycle cost and gives the recipe's reward as XP of the
		/// weapon's type. Either is refused when the player holds too little. Inventory paths name
		/// array elements by their ID in parentheses, as the client's Pathing reads them.
		/// </summary>
		private JObject ModifyWeapon(BackendUser me, int weaponID, bool craft, ref int status)
		{
			JToken recipe = StaticRow("weaponrecipes", weaponID);
			if (recipe == null) { status = 404; return Error("No recipe for this weapon."); }
			JObject profile = me.Profile;
			var weapons = (JArray)me.Data["weapons"];
			JObject Owned(int id)
			{
				JObject weapon = weapons.OfType<JObject>().FirstOrDefault(w => w.Value<int>("id") == id);
				if (weapon == null) weapons.Add(weapon = new JObject { ["id"] = id, ["amount"] = 0, ["weapon_kills"] = 0 });
				return weapon;
			}
			// A currency type comes as its number (0 gold, 1 paragon) or its name.
			string Field(JToken type) => type.Type == JTokenType.Integer ? ((int)type == 1 ? "paragon" : "gold") : ((string)type).ToLowerInvariant();

			var costs = ((craft ? recipe["recipe"]?["currencies"] : recipe["recycle_cost"]?["currencies"]) as JArray ?? new JArray()).Select(c => (field: Field(c["type"]), amount: c.Value<int>("amount"))).ToList();
			var taken = craft ? (recipe["recipe"]?["weapons"] as JArray ?? new JArray()).Select(w => (id: w.Value<int>("id"), amount: w.Value<int>("amount"))).ToList() : new List<(int id, int amount)> { (weaponID, 1) };
			if (costs.Any(c => profile.Value<int?>(c.field) < c.amount) || taken.Any(t => Owned(t.id).Value<int>("amount") < t.amount))
			{
				status = 400;
				return Error("Not enough materials.");
			}

			var updates = new List<(string, JToken)>();
			foreach (var cost in costs)
			{
				profile[cost.field] = profile.Value<int>(cost.field) - cost.amount;
				updates.Add(("profile." + cost.field, profile[cost.field]));
			}
			foreach (var item in taken)
			{
				JObject weapon = Owned(item.id);
				weapon["amount"] = weapon.Value<int>("amount") - item.amount;
				updates.Add(($"weapons({item.id}).amount", weapon["amount"]));
			}
			if (craft)
			{
				JObject weapon = Owned(weaponID);
				weapon["amount"] = weapon.Value<int>("amount") + 1;
				updates.Add(($"weapons({weaponID}).amount", weapon["amount"]));
			}
			else
			{
				int typeID = StaticRow("weapons", weaponID)?.Value<int>("weapon_type_id") ?? 0;
				var types = (JArray)me.Data["weapon_types"];
				JObject type = types.OfType<JObject>().FirstOrDefault(t => t.Value<int>("id") == typeID);
				if (type == null) types.Add(type = new JObject { ["id"] = typeID, ["xp"] = 0 });
				type["xp"] = type.Value<int>("xp") + recipe.Value<int>("recycle_reward");
				updates.Add(($"weapon_types({typeID}).xp", type["xp"]));
			}
			return Ok(Inventory(updates.ToArray()));
		}

		/// <summary>
		/// Where a store item of each type goes in the player's data: an array element by the item's
		/// ID and the field that its amount is added to, or that is set when the item is owned.
		/// </summary>
		private static readonly Dictionary<int, (string array, string field)> StoreItemPlaces = new Dictionary<int, (string, string)>
		{
			{ 3, ("weapons", "amount") }, { 4, ("weapon_types", "blueprints_collected") }, { 5, ("perks", "is_owned") },
			{ 6, ("avatars", "is_owned") }, { 7, ("badges", "is_owned") }, { 8, ("weapon_types", "xp") },
			{ 10, ("perks", "blueprints_collected") }, { 11, ("avatar_skins", "is_owned") }, { 12, ("jets", "is_owned") },
		};

		/// <summary>
		/// A store bundle bought with the game's own currency that the client names (1 paragon,
		/// 2 gold): its price is taken and its items given (currencies to the profile, a pack to the
		/// first empty bounty slot), and the store slots that offer it are bought. Refused when the
		/// bundle has no price in that currency or the player holds less. Answers the currency left
		/// and the inventory updates.
		/// </summary>
		private JObject PurchaseWithGameCurrency(BackendUser me, JObject data, ref int status)
		{
			int bundleID = data.Value<int>("bundle_id");
			int currency = data.Value<int>("currency");
			JToken bundle = StaticRow("storebundles", bundleID);
			if (bundle == null) { status = 404; return Error("No such bundle."); }
			string Field(int type) => type == 1 ? "paragon" : type == 2 ? "gold" : null;
			string paid = Field(currency);
			int price = paid != null ? bundle.Value<int?>("price_" + paid) ?? 0 : 0;
			if (price <= 0) { status = 400; return Error("This bundle is not sold for this currency."); }
			JObject profile = me.Profile;
			if (profile.Value<int>(paid) < price) { status = 400; return Error("Not enough " + paid + "."); }

			profile[paid] = profile.Value<int>(paid) - price;
			var updates = new List<(string, JToken)>();
			foreach (JToken item in bundle["items"] as JArray ?? new JArray())
			{
				int type = item.Value<int>("item_type_id"), id = item.Value<int>("item_id"), amount = item.Value<int>("amount");
				if (Field(type) != null)
				{
					profile[Field(type)] = profile.Value<int>(Field(type)) + amount;
					updates.Add(("profile." + Field(type), profile[Field(type)]));
				}
				else if (StoreItemPlaces.TryGetValue(type, out var place))
				{
					var owned = (JArray)me.Data[place.array];
					JObject entry = owned.OfType<JObject>().FirstOrDefault(e => e.Value<int>("id") == id);
					if (entry == null) owned.Add(entry = new JObject { ["id"] = id });
					entry[place.field] = place.field == "is_owned" ? (JToken)true : entry.Value<int>(place.field) + amount;
					updates.Add(($"{place.array}({id}).{place.field}", entry[place.field]));
				}
				else if (type == 9)
				{
					JToken slot = me.Data["bounty_slots"].FirstOrDefault(b => !b.Value<bool>("is_full"));
					if (slot == null) continue;
					slot["is_full"] = true;
					slot["pack_id"] = id;
					int slotID = slot.Value<int>("slot_id");
					updates.Add(($"bounty_slots({slotID}).is_full", true));
					updates.Add(($"bounty_slots({slotID}).pack_id", id));
				}
			}
			// A bundle of the dynamic store is bought out of the player's store slots that offer it.
			foreach (JToken slot in me.Data["store_slots"].Where(s => s.Value<int>("bundle_id") == bundleID))
			{
				slot["is_purchased"] = true;
				updates.Add(($"store_slots({slot["id"]}).is_purchased", true));
			}
			updates.Add(("profile." + paid, profile[paid]));
			return Ok(new JObject { ["bundle_id"] = bundleID, ["currency"] = currency, ["currency_amount_left"] = profile[paid] }, Inventory(updates.ToArray()));
		}

		private JObject AccountAccess(JObject data, ref int status)
		{
			string deviceID = data.Value<string>("device_id");
			string midatorID = data.Value<string>("midator_id");
			BackendUser user;
			string accountStatus = "Current";
			if (!string.IsNullOrEmpty(midatorID))
			{
				user = Store.FindByMidator(midatorID);
				if (user == null || user.MidatorToken == null || user.MidatorToken != data.Value<string>("midator_token"))
				{
					status = 401;
					return Error("This ID login is no longer valid. Please log in again.");
				}
			}
			else
			{
				if (string.IsNullOrEmpty(deviceID)) { status = 400; return Error("A device ID is required."); }
				user = Store.FindByDevice(deviceID);
				if (user == null)
				{
					user = Store.CreateUser(deviceID, null, _staticData);
					accountStatus = "New";
				}
			}
			user.JWT = Guid.NewGuid().ToString("N");
			return Ok(new JObject
			{
				["auth"] = new JObject { ["user_id"] = user.UserID, ["user_token"] = user.Token },
				["jwt"] = user.JWT,
				["notification_channel"] = "user-" + user.UserID,
				["current_time"] = Now(),
				["account_status"] = accountStatus
			});
		}

		/// <summary>The routes the match server calls: it registers, checks its players' tokens, keeps its rooms and sends the scores.</summary>
		private JObject ServerRoute(string path, JObject request, JObject data)
		{
			switch (path)
			{
				case "/api/server/authenticate":
				{
					int serverID = Store.RegisterServer(data.Value<string>("auth_ip") ?? "127.0.0.1");
					return Ok(new JObject { ["server_id"] = serverID });
				}
				case "/api/server/user/authenticate":
				{
					var results = new JArray();
					foreach (JToken entry in request["data"] as JArray ?? new JArray())
					{
						// Each entry carries the user's ID and token under "auth"; the answer is the user's
						// profile with the admin flag as 0/1, its loadouts and its directive IDs.
						JToken auth = entry["auth"] ?? entry;
						int userID = auth.Value<int?>("user_id") ?? -1;
						if (Store.Users.TryGetValue(userID, out BackendUser user) && user.Token == auth.Value<string>("user_token"))
						{
							var result = (JObject)user.Profile.DeepClone();
							result["is_admin"] = user.Profile.Value<bool?>("is_admin") == true ? 1 : 0;
							result["loadout"] = user.Data["loadouts"].DeepClone();
							result["directives"] = new JArray(user.Data["directives"].Select(d => d["id"]));
							results.Add(result);
						}
					}
					return Ok(results);
				}
				case "/api/server/user/disconnect":
					return Ok();
				case "/api/server/rooms/create":
				{
					// Answers the new rooms only, each with its ID and the flags as the 0/1 the server reads.
					var created = new JArray();
					foreach (JToken room in data["room_list"] as JArray ?? new JArray())
					{
						var copy = (JObject)room.DeepClone();
						int roomID = room.Value<int?>("room_id") ?? (Store.Rooms.Count == 0 ? 1 : Store.Rooms.Keys.Max() + 1);
						copy["room_id"] = roomID;
						// Each room gets the five-character code that players join it by.
						do copy["room_code"] = string.Concat(Enumerable.Range(0, 5).Select(_ => RoomCodeLetters[Random.Shared.Next(RoomCodeLetters.Length)]));
						while (Store.Rooms.Values.Any(r => r.Value<string>("room_code") == (string)copy["room_code"]));
						copy["is_private"] = room.Value<bool?>("is_private") == true ? 1 : 0;
						copy["is_custom"] = room.Value<bool?>("is_custom") == true ? 1 : 0;
						Store.Rooms[roomID] = copy;
						created.Add(copy);
					}
					return Ok(created);
				}
				case "/api/server/rooms/destroy":
				{
					foreach (JToken room in data["room_list"] as JArray ?? new JArray())
					{
						Store.Rooms.Remove(room.Value<int?>("room_id") ?? -1);
					}
					return Ok();
				}
				case "/api/server/rooms/update":
				{
					if (int.TryParse(data.Value<string>("room_id"), out int roomID) && Store.Rooms.TryGetValue(roomID, out JObject room))
					{
						room.Merge(data);
					}
					return Ok();
				}
				case "/api/server/rooms/submit-scores":
				{
					var results = new JArray();
					// One entry of "stats" a player, with the match's totals ("scores" are the single score events).
					foreach (JToken score in data["stats"] as JArray ?? new JArray())
					{
						if (!Store.Users.TryGetValue(score.Value<int?>("user_id") ?? -1, out BackendUser user)) continue;
						JObject profile = user.Profile;
						profile["total_games"] = profile.Value<int>("total_games") + 1;
						profile["total_score"] = profile.Value<int>("total_score") + (score.Value<int?>("score") ?? 0);
						profile["total_kills"] = profile.Value<int>("total_kills") + (score.Value<int?>("kills") ?? 0);
						profile["total_deaths"] = profile.Value<int>("total_deaths") + (score.Value<int?>("deaths") ?? 0);
						profile["total_wins"] = profile.Value<int>("total_wins") + (score.Value<bool>("won") ? 1 : 0);
						profile["total_losses"] = profile.Value<int>("total_losses") + (score.Value<bool>("won") || score.Value<bool>("tied") ? 0 : 1);
						// The gold and valor that the match earned the player.
						profile["gold"] = profile.Value<int>("gold") + (score.Value<int?>("gold") ?? 0);
						profile["valor"] = profile.Value<int>("valor") + (score.Value<int?>("valor_delta") ?? 0);
						// Each challenge counts the stat its row names; a level is reached at its amount, times the multiplier per level above the first.
						foreach (JToken challenge in user.Data["challenges"])
						{
							JToken row = StaticRow("challenges", challenge.Value<int>("id"));
							if (row == null) continue;
							challenge["progress_amount"] = challenge.Value<int>("progress_amount") + (score.Value<int?>(row.Value<string>("requirement_type")) ?? 0);
							while (challenge.Value<int>("current_level") < row.Value<int>("levels") && challenge.Value<int>("progress_amount") >= (int)(row.Value<int>("requirement_amount") * Math.Pow(row.Value<double>("requirement_multiplier"), challenge.Value<int>("current_level"))))
								challenge["current_level"] = challenge.Value<int>("current_level") + 1;
						}
						results.Add(new JObject { ["user_id"] = user.UserID });
					}
					return Ok(results);
				}
			}
			return Error("No route " + path);
		}

		private static JObject ClanOnly(JObject clan)
		{
			var copy = (JObject)clan.DeepClone();
			copy["member_amount"] = ((JArray)clan["members"]).Count;
			copy.Remove("members");
			return copy;
		}

		private JObject ClanWithMembers(JObject clan)
		{
			var members = ((JArray)clan["members"]).Select(id => Store.Users.TryGetValue((int)id, out BackendUser u) ? u.Profile.DeepClone() : null).Where(p => p != null);
			return new JObject { ["clan"] = ClanOnly(clan), ["members"] = new JArray(members) };
		}
	}
}
