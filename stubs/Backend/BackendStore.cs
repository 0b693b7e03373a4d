// Stand-in for the game's backend server: answers each XRequest with XResponse from what it keeps per player and per match, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
	/// <summary>
	/// Keeps what players upload and reads it back; it decides no game rule (prices, rewards,
	/// scores), so calls that need one get no answer fields or an error.
	/// </summary>
	public class BackendStore
	{
		private class PlayerRecord
		{
			public string Progress;
			public string LocalStats;
			public JToken DailyObjectives;
			public readonly HashSet<DateTime> LoginDays = new HashSet<DateTime>();
			public readonly Dictionary<string, JToken> Achievements = new Dictionary<string, JToken>();
			public readonly Dictionary<string, JToken> Objectives = new Dictionary<string, JToken>();
		}

		private class MatchRecord
		{
			public string Id;
			public JToken Meta;
			public JToken Players;
			public JToken Stats = new JArray();
			public readonly JArray Inputs = new JArray();
			public bool Live = true;
		}

		private readonly Dictionary<string, PlayerRecord> _players = new Dictionary<string, PlayerRecord>();
		private readonly List<MatchRecord> _matches = new List<MatchRecord>();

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
				case "GetOtherPlayerProgress":
					string requested = (string)request["pId"] ?? playerId;
					if (!_players.TryGetValue(requested, out other) || other.Progress == null)
					{
						return call == "GetPlayerProgress" ? null : "Player not found";
					}
					response["data"] = other.Progress;
					return null;
				case "UploadLocalProgress":
					player.Progress = (string)request["progress"];
					return null;
				case "UploadLocalStats":
					player.LocalStats = (string)request["localStats"];
					return null;
				case "SetDailyObjectives":
					player.DailyObjectives = request["obj"];
					response["nextDay"] = Now(DateTime.UtcNow.Date.AddDays(1));
					response["loginDay"] = player.LoginDays.Count;
					return null;
				case "GetCurrentTime":
					response["time"] = Now();
					return null;
				case "UpdateAchievement":
					player.Achievements[(string)request["id"]] = request;
					return null;
				case "UpdateObjective":
					player.Objectives[(string)request["idx"]] = request;
					return null;
				case "GetGameRewards":
					response["rewards"] = "[]";
					return null;
				case "RedeemItem":
					response["success"] = false;
					return null;
				case "BuyPinata":
				case "BuyVariant":
					return "Purchases are not kept by this stand-in";
				case "EquipStoreItem":
				case "OpenPinata":
				case "ClaimDailyReward":
				case "UnlockItems":
				case "GetMatchScore":
				case "NotifyStartMatch":
					return null;
				case "CreateMatch":
					match = new MatchRecord { Id = Guid.NewGuid().ToString("N"), Meta = request["meta"], Players = request["players"] };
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
					match.Live = (int?)request["fin"] != 1;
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

		/// <summary>A base 64 ticket that the Steam stand-in issued names its owner's Steam id; else null.</summary>
		private static string ReadSteamTicket(string ticket)
		{
			ulong steamId;
			uint appId;
			try
			{
				byte[] bytes = Convert.FromBase64String(ticket ?? string.Empty);
				return Steamworks.SteamAuthTicket.TryDecode(bytes, bytes.Length, out steamId, out appId) ? steamId.ToString() : null;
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
