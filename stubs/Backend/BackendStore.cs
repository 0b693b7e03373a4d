// Stand-in for the game's backend server: answers each XRequest with XResponse from what it keeps per player and per match, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
	/// <summary>
	/// Keeps what players upload and reads it back; it decides no game rule (prices, rewards,
	/// scores), so calls that need one get an error.
	/// </summary>
	public class BackendStore
	{
		private class PlayerRecord
		{
			public string Name;
			/// <summary>What the client reads back as its progress, under the keys it reads.</summary>
			public readonly JObject Progress = new JObject();
			public readonly HashSet<DateTime> LoginDays = new HashSet<DateTime>();
		}

		private class MatchRecord
		{
			public string Id;
			public JObject Meta;
			public JToken Players;
			public JToken Stats = new JArray();
			public readonly JArray Inputs = new JArray();
			public bool Live = true;
		}

		/// <summary>The progress key of each kind of item the client equips for the player.</summary>
		private static readonly Dictionary<string, string> EquipKeys = new Dictionary<string, string>
		{
			{ "avatar", "eqAvatar" }, { "ko", "eqKO" }, { "koTrail", "eqKTrail" }, { "koSuper", "eqKSuper" },
		};
		/// <summary>The character progress key of each kind of item the client equips for one character.</summary>
		private static readonly Dictionary<string, string> CharacterEquipKeys = new Dictionary<string, string>
		{
			{ "winPose", "eqWinPose" }, { "taunt", "eqTaunt" }, { "charColor", "eqColor" },
		};

		private readonly uint _appId;
		private readonly Dictionary<string, PlayerRecord> _players = new Dictionary<string, PlayerRecord>();
		private readonly List<MatchRecord> _matches = new List<MatchRecord>();

		public BackendStore(uint appId)
		{
			_appId = appId;
		}

		public JObject Answer(BackendSession session, JObject request)
		{
			string eventName = (string)request["event"];
			if (eventName == "AuthenticationRequest")
			{
				return Authenticate(session, request);
			}
			if (eventName == null || !eventName.EndsWith("Request"))
			{
				return null;
			}
			string call = eventName.Substring(0, eventName.Length - "Request".Length);
			JObject response = new JObject();
			response["event"] = call + "Response";
			response["requestId"] = request["requestId"];
			string error = session.PlayerId == null ? "Not authenticated" : null;
			if (error == null)
			{
				lock (_players)
				{
					error = Call(call, session.PlayerId, request, response);
				}
			}
			if (error != null)
			{
				response["error"] = new JObject { { "message", error } };
			}
			Console.WriteLine("Backend: " + call + " from " + session.PlayerId + (error != null ? ": " + error : string.Empty));
			return response;
		}

		private JObject Authenticate(BackendSession session, JObject request)
		{
			JObject response = new JObject();
			response["event"] = "AuthenticationResponse";
			string playerId = ReadSteamTicket((string)request["auth"]);
			if (playerId == null)
			{
				response["error"] = new JObject { { "message", "Invalid auth ticket" } };
				Console.WriteLine("Backend: refused a sign-in with an invalid ticket");
				return response;
			}
			session.PlayerId = playerId;
			lock (_players)
			{
				Player(playerId).LoginDays.Add(DateTime.UtcNow.Date);
				Player(playerId).Name = (string)request["pN"];
			}
			response["time"] = Now();
			// Where a loopback client is, is not known.
			response["geo"] = "{\"latitude\":0,\"longitude\":0,\"country_code\":null}";
			Console.WriteLine("Backend: " + playerId + " signed in as " + (string)request["pN"]);
			return response;
		}

		/// <summary>Fills the response for one call; returns an error message, or null.</summary>
		private string Call(string call, string playerId, JObject request, JObject response)
		{
			PlayerRecord player = Player(playerId);
			PlayerRecord other;
			MatchRecord match = Match((string)request["mId"]);
			switch (call)
			{
				case "GetPlayerProgress":
					// A player with nothing kept yet gets an empty progress.
					response["data"] = Player((string)request["pId"] ?? playerId).Progress.ToString(Formatting.None);
					return null;
				case "GetOtherPlayerProgress":
					if (!_players.TryGetValue((string)request["pId"] ?? string.Empty, out other))
					{
						return "Player not found";
					}
					response["data"] = Profile(other).ToString(Formatting.None);
					return null;
				case "UploadLocalProgress":
					player.Progress.Merge(JObject.Parse((string)request["progress"]), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
					return null;
				case "UploadLocalStats":
					player.Progress["localStats"] = JToken.Parse((string)request["localStats"]);
					return null;
				case "SetDailyObjectives":
					// The day's objectives are the client's; the day boundary is this server's midnight (UTC).
					long nextDay = Now(DateTime.UtcNow.Date.AddDays(1));
					player.Progress["daily"] = new JObject
					{
						{ "nextDay", nextDay }, { "loginDay", player.LoginDays.Count }, { "receivedReward", false },
						{ "objectives", JToken.Parse((string)request["obj"]) },
					};
					response["nextDay"] = nextDay;
					response["loginDay"] = player.LoginDays.Count;
					return null;
				case "GetCurrentTime":
					response["time"] = Now();
					return null;
				case "UpdateAchievement":
					return KeepProgress(Child(Player((string)request["pId"] ?? playerId).Progress, "achievements"), (string)request["id"], request);
				case "UpdateObjective":
					JArray objectives = player.Progress.SelectToken("daily.objectives") as JArray;
					int index = (int)request["idx"];
					return objectives == null || index < 0 || index >= objectives.Count ? "Objective not found" : KeepProgress(objectives, index, request);
				case "EquipStoreItem":
					return Equip(player.Progress, request);
				case "UnlockItems":
					JArray items = player.Progress["items"] as JArray ?? new JArray();
					foreach (JToken id in request["ids"] ?? new JArray())
					{
						if (!items.Any(item => (int)item == (int)id))
						{
							items.Add((int)id);
						}
					}
					player.Progress["items"] = items;
					response["success"] = true;
					return null;
				case "RedeemItem":
					response["success"] = false;
					return null;
				case "BuyPinata":
				case "BuyVariant":
					return "Purchases are not kept by this stand-in";
				case "OpenPinata":
				case "ClaimDailyReward":
				case "GetGameRewards":
				case "GetMatchScore":
					return "Rewards and scores are not decided by this stand-in";
				case "NotifyStartMatch":
					return null;
				case "CreateMatch":
					match = new MatchRecord { Id = Guid.NewGuid().ToString("N"), Meta = request["meta"] as JObject ?? new JObject(), Players = request["players"] };
					_matches.Add(match);
					response["matchId"] = match.Id;
					return null;
				case "GetPlayerMatchHistory":
					string historyOf = (string)request["pId"] ?? playerId;
					int skip = (int?)request["skip"] ?? 0;
					response["data"] = new JArray(_matches.Where(m => m.Players != null && m.Players.Any(p => (string)p["pId"] == historyOf)).Reverse().Skip(skip)
						.Select(m => new JObject { { "_id", m.Id }, { "players", m.Players }, { "meta", m.Meta }, { "stats", m.Stats } }));
					return null;
				case "GetLiveMatches":
					response["data"] = new JArray(_matches.Where(m => m.Live).Reverse().Skip((int?)request["skip"] ?? 0)
						.Select(m => new JObject { { "_id", m.Id }, { "players", m.Players }, { "meta", m.Meta }, { "live", true } }));
					return null;
			}

			if (match == null)
			{
				return "Match not found";
			}
			switch (call)
			{
				case "UploadMatchInputs":
					match.Inputs.Add(request["inputs"]);
					match.Stats = request["stats"] ?? match.Stats;
					bool finished = (int?)request["fin"] == 1;
					match.Live = !finished;
					// The meta as the client reads it: the frames uploaded so far, and whether the match was played to its end.
					match.Meta["f"] = request["fT"];
					match.Meta["gF"] = finished;
					return null;
				case "NotifyEndMatch":
					match.Live = false;
					return null;
				case "GetMatch":
					response["meta"] = match.Meta;
					response["players"] = match.Players;
					response["stats"] = match.Stats;
					response["inputs"] = match.Inputs;
					break;
				case "GetMatchInputs":
					response["inputs"] = new JArray(match.Inputs.Skip((int?)request["dChk"] ?? 0));
					break;
				default:
					return "Unknown request";
			}
			if (match.Live)
			{
				response["live"] = true;
			}
			return null;
		}

		/// <summary>
		/// Keeps an achievement's or objective's progress, completed and claimed flags as the client
		/// sent them; a claim asks for rewards, which are not decided here.
		/// </summary>
		private static string KeepProgress(JContainer kept, object key, JObject request)
		{
			JObject entry = kept[key] as JObject ?? new JObject();
			if ((bool?)request["cl"] == true && (bool?)entry["claimed"] != true)
			{
				return "Rewards and scores are not decided by this stand-in";
			}
			entry["progress"] = request["p"];
			entry["completed"] = request["co"];
			entry["claimed"] = request["cl"];
			kept[key] = entry;
			return null;
		}

		/// <summary>Keeps what the client equipped, where its progress has it.</summary>
		private static string Equip(JObject progress, JObject request)
		{
			string type = (string)request["t"] ?? string.Empty;
			string key;
			if (type == "title")
			{
				progress["eqMastery"] = request["cId"];
			}
			else if (type == "tauntEmoji")
			{
				// All three positions, as the client's EnsureEmoji fills them.
				if (progress["eqEmoji"] == null)
				{
					progress["eqEmoji"] = new JObject { { "1", 0 }, { "2", 0 }, { "3", 0 } };
				}
				progress["eqEmoji"][(string)request["emojiPos"]] = request["storeId"];
			}
			else if (EquipKeys.TryGetValue(type, out key))
			{
				progress[key] = request["storeId"];
			}
			else if (CharacterEquipKeys.TryGetValue(type, out key))
			{
				Child(Child(progress, "characters"), (string)request["cId"])[key] = request["storeId"];
			}
			else
			{
				return "Unknown item type";
			}
			return null;
		}

		/// <summary>What other players may see of a player: the profile's keys, empty where nothing is kept.</summary>
		private static JObject Profile(PlayerRecord player)
		{
			JObject profile = new JObject { { "playerName", player.Name }, { "items", new JArray() }, { "characters", new JObject() }, { "onlineStats", new JObject() } };
			foreach (string key in new[] { "items", "characters", "onlineStats", "eqAvatar", "eqMastery" })
			{
				if (player.Progress[key] != null)
				{
					profile[key] = player.Progress[key];
				}
			}
			return profile;
		}

		private static JObject Child(JObject parent, string key)
		{
			JObject child = parent[key] as JObject;
			if (child == null)
			{
				child = new JObject();
				parent[key] = child;
			}
			return child;
		}

		/// <summary>A base 64 ticket that the Steam stand-in issued for this game names its owner's Steam id; else null.</summary>
		private string ReadSteamTicket(string ticket)
		{
			ulong steamId;
			uint appId;
			try
			{
				byte[] bytes = Convert.FromBase64String(ticket ?? string.Empty);
				return Steamworks.SteamAuthTicket.TryDecode(bytes, bytes.Length, out steamId, out appId) && appId == _appId ? steamId.ToString() : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		private PlayerRecord Player(string playerId)
		{
			PlayerRecord player;
			if (!_players.TryGetValue(playerId, out player))
			{
				player = new PlayerRecord();
				_players[playerId] = player;
			}
			return player;
		}

		private MatchRecord Match(string matchId)
		{
			return _matches.FirstOrDefault(m => m.Id == matchId);
		}

		private static long Now(DateTime? at = null)
		{
			return (long)((at ?? DateTime.UtcNow) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}
	}
}
