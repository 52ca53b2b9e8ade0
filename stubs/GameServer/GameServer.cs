// Stand-in for the game's web server, which can't be had: a plain HTTP server on loopback
// (System.Net.HttpListener) that the example and the tests start in-process. It keeps the players
// in memory by session token, reads the rules from data/rules.json and its own rules from
// data/server.json, and answers every route the client calls with the game's own data classes,
// applying the change each route names to the stored player. Billing is unpaid here: a purchase
// that needs the store's receipt is refused unless a test sets VerifyReceipt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalvodor.Siege.Server
{
	public class GameServer
	{
		// A request as a route sees it: the path's placeholders by name, the form fields, and the
		// stored player whose session token is the path's {t}.
		class Call
		{
			public Dictionary<string, string> Path = new Dictionary<string, string>();
			public Dictionary<string, string> Form;
			public string Token;
			public Player Player;

			public string this[string name] { get { return Path[name]; } }
			public int Int(string name) { return int.Parse(Path[name]); }
			public bool Bool(string name) { return bool.Parse(Path[name]); }
		}

		// A battle from joining to its end; its token is also its match GUID.
		class Battle
		{
			public string Token, Bracket;
			public List<Player> Players = new List<Player>();
			public BattleHeader Header;
			public BattleLog Log;
			public List<Player> Rewarded = new List<Player>();
			// The rune each player joined with.
			public Dictionary<Player, int> Runes = new Dictionary<Player, int>();
		}

		const string Ladder = "ladder", Challenge = "challenge";
		// The answer for a path that names nothing stored: an unknown session token, match or profile.
		static readonly object NotFound = new object();

		readonly string rulesJson;
		readonly ServerRules serverRules;
		readonly List<(string[] template, Func<Call, object> answer)> routes = new List<(string[], Func<Call, object>)>();
		readonly Dictionary<string, Player> sessions = new Dictionary<string, Player>();
		readonly Dictionary<string, Player> devices = new Dictionary<string, Player>();
		readonly List<Player> players = new List<Player>();
		readonly Dictionary<string, Player> deviceLinks = new Dictionary<string, Player>();
		readonly Dictionary<string, Player> socialIds = new Dictionary<string, Player>();
		readonly Dictionary<string, Battle> battles = new Dictionary<string, Battle>();
		// Things a player gets once: tutorial awards, a card of the day vote each day.
		readonly HashSet<string> givenOnce = new HashSet<string>();
		readonly Dictionary<DateTime, int[]> cardOfDayVotes = new Dictionary<DateTime, int[]>();
		readonly Random random = new Random();
		HttpListener listener;
		Thread loop;

		public readonly BattleRuleset BattleRuleset;
		public readonly MetaRuleset MetaRuleset;
		public readonly CurrentChallengesPayload Challenges;
		// The clan chat's open card requests by message id, as members post them.
		public readonly Dictionary<string, ClanMessage> DonationRequests = new Dictionary<string, ClanMessage>();
		// The clans the players are in, by clan id.
		public readonly Dictionary<string, Clan> Clans = new Dictionary<string, Clan>();

		/// <summary>
		/// Judges a store receipt (store item id, verification data). Nothing here can ask the store,
		/// so every receipt is refused; only a test sets another answer.
		/// </summary>
		public Func<string, string, bool> VerifyReceipt = (storeItemId, verificationData) => false;

		/// <summary>
		/// What status.json says; a test may take the server down for maintenance, or the file away
		/// (null: a 404).
		/// </summary>
		public JObject Status = new JObject() { ["status"] = "up" };

		/// <summary>
		/// What clients reported for the server's logs (trace messages, device events, battle
		/// experiences), as (kind, body) in the order they came.
		/// </summary>
		public readonly System.Collections.Concurrent.ConcurrentQueue<KeyValuePair<string, string>> Reports = new System.Collections.Concurrent.ConcurrentQueue<KeyValuePair<string, string>>();

		/// <summary>
		/// Root address once started, e.g. http://127.0.0.1:5000/; status.json and news.json are
		/// served under it and the API under ApiUrl.
		/// </summary>
		public string BaseUrl { get; private set; }
		public string ApiUrl { get { return BaseUrl + "api/"; } }

		/// <summary>
		/// The stored players by session token. Read it between requests.
		/// </summary>
		public IReadOnlyDictionary<string, Player> Players { get { return sessions; } }

		public GameServer(string dataFolder)
		{
			rulesJson = File.ReadAllText(System.IO.Path.Combine(dataFolder, "rules.json"));
			BattleRuleset = JsonConvert.DeserializeObject<BattleRuleset>(rulesJson);
			MetaRuleset = JsonConvert.DeserializeObject<MetaRuleset>(rulesJson);
			Challenges = JsonConvert.DeserializeObject<CurrentChallengesPayload>(rulesJson);
			string serverFile = System.IO.Path.Combine(dataFolder, "server.json");
			serverRules = File.Exists(serverFile) ? JsonConvert.DeserializeObject<ServerRules>(File.ReadAllText(serverFile)) : new ServerRules();
			AddRoutes();
		}

		/// <summary>
		/// Starts answering on 127.0.0.1 at the given port, or at a free one for 0; returns BaseUrl.
		/// </summary>
		public string Start(int port = 0)
		{
			if (port == 0) {
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			BaseUrl = "http://127.0.0.1:" + port + "/";
			listener = new HttpListener();
			listener.Prefixes.Add(BaseUrl);
			listener.Start();
			loop = new Thread(Listen) { IsBackground = true, Name = "GameServer" };
			loop.Start();
			return BaseUrl;
		}

		public void Stop()
		{
			if (listener == null) return;
			listener.Close();
			loop.Join(TimeSpan.FromSeconds(2));
			listener = null;
		}

		/// <summary>
		/// The battle relay's part: ends the battle joined under battleToken (also its match GUID)
		/// with its winner (and the sides' destruction points when given), so getmatchreward pays each
		/// side, the battle shows in their battle headers, and getbattlelog serves the log when one is
		/// given. The sides' completion reports give the reason and the runes used, whose cooldowns
		/// start now.
		/// </summary>
		public void EndBattle(string battleToken, WinningPlayer winner, BattleLog log = null, int[] destructionPoints = null, params NetworkMessage.CompletionInfo[] sides)
		{
			lock (sessions) {
				var battle = battles[battleToken];
				var used = battle.Players.Select((p, i) => sides.Any(side => side.playerUsedRune[i])).ToArray();
				foreach (var pair in battle.Runes.Where(pair => used[battle.Players.IndexOf(pair.Key)])) {
					var rune = pair.Key.Season.Runes.Find(check => check.RuneId == pair.Value);
					rune.LastUsed = DateTime.UtcNow;
					rune.CooldownBoosted = false;
				}
				int points = battle.Bracket == Challenge ? 0 : serverRules.VictoryPointsPerWin;
				int lost = battle.Bracket == Challenge ? 0 : -serverRules.VictoryPointsPerLoss;
				battle.Header = new BattleHeader() {
					matchTime = DateTime.UtcNow,
					matchBracket = battle.Bracket,
					matchGUID = battle.Token,
					players = battle.Players.Select(p => p.GetPlayerProfile(MetaRuleset)).ToArray(),
					completionReason = sides.Select(side => side.completedReason).FirstOrDefault(),
					winningPlayer = winner,
					playerDestructionPoints = destructionPoints ?? new int[battle.Players.Count],
					playerUsedRune = used,
					playerVictoryPointDelta = battle.Players.Select((p, i) => winner == WinningPlayer.Draw ? 0 : (int)winner == i + 1 ? points : lost).ToArray()
				};
				battle.Log = log;
				if (log != null) log.header = battle.Header;
			}
		}

		/// <summary>
		/// The battle relay's part: the public profile ids of the players who joined the open battle
		/// under battleToken, in join order (their player indices), and the card it boosts: the card
		/// of the day, none in a challenge whose rule does not allow it; null for a token that names
		/// no open battle.
		/// </summary>
		public string[] BattlePlayers(string battleToken, out int boostedCard)
		{
			lock (sessions) {
				Battle battle;
				bool open = battles.TryGetValue(battleToken, out battle) && battle.Header == null;
				boostedCard = open && battle.Bracket == Challenge && !Challenges.FindChallenge(battle.Players[0].ChallengeState.id).allowCardOfTheDay ? 0 : CardOfTheDay(DateTime.UtcNow).CardOfTheDay;
				return open ? battle.Players.Select(p => p.PublicProfileID).ToArray() : null;
			}
		}

		void Listen()
		{
			while (true) {
				HttpListenerContext context;
				try {
					context = listener.GetContext();
				}
				catch (Exception) {
					// Closed: IsListening may not have turned false yet, and a GetContext begun
					// again on the closed listener would never return.
					return;
				}
				Answer(context);
			}
		}

		// A route's reply goes out as raw text when it is a string, as JSON otherwise, empty for
		// null; an answer that throws (a malformed path or a missing field) is a 500.
		void Answer(HttpListenerContext context)
		{
			int status = 200;
			string body = "";
			try {
				object reply;
				lock (sessions) {
					reply = Route(context.Request);
					if (reply == NotFound) status = 404;
					else if (reply is string) body = (string)reply;
					else if (reply != null) body = JsonConvert.SerializeObject(reply);
				}
			}
			catch (Exception e) {
				status = 500;
				body = e.Message;
			}
			var bytes = Encoding.UTF8.GetBytes(body);
			var response = context.Response;
			try {
				// Each call on its own connection, so none outlives Stop.
				response.KeepAlive = false;
				response.StatusCode = status;
				response.ContentType = body.StartsWith("{") || body.StartsWith("[") ? "application/json" : "text/plain";
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
			}
			catch (Exception) {
				// The client gave up waiting, or the server stopped.
			}
		}

		object Route(HttpListenerRequest request)
		{
			var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToList();
			// status.json and news.json sit at the root, everything else under api/.
			if (segments[0] == "api") segments.RemoveAt(0);
			foreach (var route in routes) {
				var call = Match(route.template, segments);
				if (call == null) continue;
				call.Form = ReadForm(request);
				if (call.Path.TryGetValue("t", out call.Token)) {
					if (!sessions.TryGetValue(call.Token, out call.Player)) return NotFound;
				}
				return route.answer(call);
			}
			return NotFound;
		}

		// A template segment is literal text, a "{name}" placeholder, or a prefix before one
		// ("C{code}").
		static Call Match(string[] template, List<string> segments)
		{
			if (template.Length != segments.Count) return null;
			var call = new Call();
			for (int i = 0; i < template.Length; i++) {
				int open = template[i].IndexOf('{');
				if (open < 0) {
					if (template[i] != segments[i]) return null;
					continue;
				}
				string prefix = template[i].Substring(0, open);
				if (!segments[i].StartsWith(prefix, StringComparison.Ordinal)) return null;
				call.Path[template[i].Substring(open + 1, template[i].Length - open - 2)] = segments[i].Substring(prefix.Length);
			}
			return call;
		}

		// Form fields come url-encoded in the body.
		static Dictionary<string, string> ReadForm(HttpListenerRequest request)
		{
			var form = new Dictionary<string, string>();
			if (!request.HasEntityBody) return form;
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
				body = reader.ReadToEnd();
			}
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				int split = pair.IndexOf('=');
				string key = split < 0 ? pair : pair.Substring(0, split);
				string value = split < 0 ? "" : pair.Substring(split + 1);
				form[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
			}
			return form;
		}

		void Add(string template, Func<Call, object> answer)
		{
			routes.Add((template.Split('/'), answer));
		}

		void AddRoutes()
		{
			// Start-up: status and news files, version check, rules, login.
			Add("status.json", c => (object)Status ?? NotFound);
			Add("news.json", c => new JArray());
			// A client older than the server's minimum must update.
			Add("versioncheck/{version}/{platform}/{passcode}", c => {
				Version version;
				return (!Version.TryParse(c["version"], out version) ? VersionCeckStatus.ERROR_CLIENT_STRING : version < Version.Parse(serverRules.MinimumClientVersion) ? VersionCeckStatus.MUST_UPDATE : VersionCeckStatus.OKAY).ToString();
			});
			Add("currentrules", c => rulesJson);
			Add("currentbattlerules", c => rulesJson);
			Add("Ruleset/{version}", c => c["version"] == MetaRuleset.RulesetVersion ? rulesJson : NotFound);
			Add("battleruleset/{version}", c => c["version"] == MetaRuleset.RulesetVersion ? rulesJson : NotFound);
			Add("authenticate", Authenticate);
			Add("clearsessiontoken/{t}", c => { sessions.Remove(c.Token); return ""; });
			Add("currentchallengerules/{hash}", c => CurrentChallenges(c["hash"]));
			Add("player/{t}/ping", c => new ServerPingPayload() { ServerTimeUTC = DateTime.UtcNow, Player = Tick(c.Player, DateTime.UtcNow) ? c.Player : null });

			// The player's own changes.
			// An empty name leaves no segment after setname/.
			foreach (string template in new[] { "player/{t}/setname/{name}", "player/{t}/setname" }) Add(template, c => {
				string error;
				bool done = c.Player.SetPlayerName(c.Path.GetValueOrDefault("name", ""), out error);
				return new SetNamePayload() { Succeeded = done, errorCode = error, Player = c.Player };
			});
			Add("player/{t}/swapspell/{deck}/{old}/{new}", c => {
				var deck = c.Player.Decks[c.Int("deck")];
				int index = Array.IndexOf(deck.SpellCards, c.Int("old"));
				if (index >= 0 && Owns(c.Player, c.Int("new"), CardType.Spell)) deck.SwapCardForCard(c.Int("new"), index);
				return c.Player;
			});
			Add("player/{t}/swaptroop/{deck}/{card}/{index}", c => {
				if (Owns(c.Player, c.Int("card"), CardType.Troop)) c.Player.Decks[c.Int("deck")].SwapTroop(c.Int("card"), c.Int("index"));
				return c.Player;
			});
			Add("player/{t}/switchdeck/{deck}", c => { c.Player.SwitchDeck(c.Int("deck")); return c.Player; });
			Add("player/{t}/levelupcard/{card}/{useGems}", c => c.Player.LevelUpCard(MetaRuleset, c.Int("card"), c.Bool("useGems")));
			Add("player/{t}/setkingdom/{kingdom}", c => {
				var kingdom = (KingdomId)c.Int("kingdom");
				if (c.Player.PlayerProgress.AwardedKingdoms.Contains(kingdom)) c.Player.SetKingdom(kingdom);
				return c.Player;
			});
			Add("player/{t}/settutorial/{tutorial}/{actions}", c => {
				c.Player.currentActiveTutorial = (Tutorial)c.Int("tutorial");
				c.Player.completedTutorialActions = c.Int("actions");
				return new TutorialUpdatePayload() { Player = c.Player };
			});
			Add("player/{t}/awardtutorialgems", c => {
				var payload = new TutorialGemsPayload() { Player = c.Player };
				if (givenOnce.Add(c.Player.id + "/gems")) {
					c.Player.PlayerProgress.Gems += serverRules.TutorialGems;
					payload.Succeeded = true;
					payload.GemsAmount = serverRules.TutorialGems;
				}
				return payload;
			});
			Add("player/{t}/tutorialonechest", c => AwardTutorialChest(c.Player, ChestRarity.TutorialOne));
			Add("player/{t}/tutorialtwochest", c => AwardTutorialChest(c.Player, ChestRarity.TutorialTwo));
			Add("player/{t}/addachprogress/{achievement}/{increment}", c => c.Player.PlayerProgress.AddProgressToAchievement(c.Player, MetaRuleset, Enum.Parse<AchievementId>(c["achievement"]), c.Int("increment")));
			Add("player/{t}/clearpersonalinfo", c => {
				c.Player.Identities = new PlayerIdentities();
				foreach (var link in socialIds.Where(pair => pair.Value == c.Player).ToList()) socialIds.Remove(link.Key);
				return "Cleared";
			});
			Add("maintenance/trace/{t}/{header}", c => Report("trace/" + c["header"], c.Form["message"]));
			Add("recorddeviceevent", c => Report("deviceevent", c.Form["deviceEvent"]));
			Add("player/{t}/battleexperience", c => Report("battleexperience", c.Form["experience"]));

			// Chests.
			Add("player/{t}/startopenchest/{slot}", c => { c.Player.StartUnlockChest(c.Int("slot"), MetaRuleset); return c.Player; });
			Add("player/{t}/openchest/{slot}/{spendGems}", c => OpenSlotChest(c.Player, c.Int("slot"), c.Bool("spendGems")));
			Add("player/{t}/openfreechest", c => OpenFreeChest(c.Player));
			Add("player/{t}/openchampionchest", c => OpenChampionChest(c.Player));
			Add("player/{t}/draftselection", c => ApplyDraftChoices(c.Player, JsonConvert.DeserializeObject<List<List<int>>>(c.Form["draftChoices"])));
			Add("player/{t}/removeinboxmessage/{message}", c => RemoveInboxMessage(c.Player, c["message"]));

			// Store.
			Add("purchasecard/{t}/{card}/{quantity}/{slot}/{useGems}", c => PurchaseDeal(c.Player, c.Int("card"), c.Int("quantity"), c.Int("slot"), c.Bool("useGems")));
			Add("purchasegold/{t}/{item}", c => PurchaseGold(c.Player, c.Int("item")));
			Add("purchasechest/{t}/{rarity}", c => PurchaseChest(c.Player, (ChestRarity)c.Int("rarity")));
			Add("purchasegems/{t}/{storeItem}", c => PurchaseGems(c.Player, c["storeItem"], c.Form["verificationData"]));
			Add("purchaseoffer/{t}/{track}/{offer}/{spendGems}", c => PurchaseOffer(c.Player, c["track"], c["offer"], c.Bool("spendGems"), c.Form["verificationData"]));
			Add("purchasemegaoffer/{t}/{offer}", c => PurchaseMegaOffer(c.Player, c["offer"], c.Form["verificationData"]));
			Add("refreshdeals/{t}", c => RefreshDeals(c.Player));
			Add("player/{t}/checknewoffers", c => NewOffers(c.Player));
			Add("player/{t}/craft/{card}/{type}/{count}", c => Craft(c.Player, c.Int("card"), Enum.Parse<CraftingType>(c["type"]), c.Int("count")));

			// Runes.
			Add("player/{t}/upgraderune/{rune}", c => c.Player.UpgradeRune(MetaRuleset, BattleRuleset, c.Int("rune")));
			Add("player/{t}/boostrune/{rune}", c => c.Player.BoostRuneCooldown(MetaRuleset, c.Int("rune"), DateTime.UtcNow));
			Add("player/{t}/collectrunerankaward/{rank}", c => CollectRuneRankAward(c.Player, Enum.Parse<RuneRank>(c["rank"])));
			Add("player/{t}/spendrunepoints/{rune}/{points}", c => SpendRunePoints(c.Player, c.Int("rune"), c.Int("points")));
			Add("player/{t}/donatecard/{request}", c => DonateCard(c.Player, c["request"]));

			// Battles.
			Add("player/{t}/joinbattle", c => JoinBattle(c.Player, Ladder));
			Add("player/{t}/joinchallengebattle/{rune}", c => JoinChallengeBattle(c.Player, c.Int("rune")));
			Add("player/{t}/cancelbattle/{battle}", c => {
				Battle battle;
				if (battles.TryGetValue(c["battle"], out battle) && battle.Header == null && battle.Players.Count == 1 && battle.Players[0] == c.Player) battles.Remove(battle.Token);
				return "";
			});
			Add("player/{t}/increasematchmaking/{battle}/{count}", c => {
				Battle battle;
				return battles.TryGetValue(c["battle"], out battle) && battle.Players.Contains(c.Player) ? TokenPayload(battle) : NotFound;
			});
			Add("player/{t}/getmatchreward/{bracket}/{match}", c => MatchReward(c.Player, c["match"]));
			Add("getbattleprofile/{profile}", c => Profile(c["profile"], true));
			Add("playerpublicprofile/{profile}", c => Profile(c["profile"]));
			Add("getplayerbattleheaders/{profile}", c => battles.Values.Where(b => b.Header != null && b.Players.Any(p => p.PublicProfileID == c["profile"])).Select(b => b.Header).OrderByDescending(h => h.matchTime).ToList());
			Add("getbattlelog/{match}", c => {
				Battle battle;
				return battles.TryGetValue(c["match"], out battle) && battle.Log != null ? battle.Log : NotFound;
			});

			// Challenges.
			Add("player/{t}/joinchallenge/{challenge}", c => JoinChallenge(c.Player, c["challenge"]));
			Add("player/{t}/leavechallenge", c => {
				// Leaving ends the run; the chest won so far stays to be opened.
				bool inChallenge = c.Player.ChallengeState.id != null;
				c.Player.ChallengeState.Complete |= inChallenge;
				return new LeaveChallengePayload() { Succeeded = inChallenge, Player = c.Player };
			});
			Add("player/{t}/openchallengechest", c => OpenChallengeChest(c.Player));

			// Other devices and social accounts.
			Add("player/{t}/generatedevicelink", c => {
				string link = random.Next(100000, 1000000).ToString();
				deviceLinks[link] = c.Player;
				return link;
			});
			// An empty code leaves no segment after linkdevicetoplayer/.
			foreach (string template in new[] { "player/{t}/linkdevicetoplayer/{link}", "player/{t}/linkdevicetoplayer" }) Add(template, c => {
				Player linked;
				if (!deviceLinks.Remove(c.Path.GetValueOrDefault("link", ""), out linked)) return "InvalidLink";
				LinkDevice(c.Form["deviceID"], linked);
				return "OK";
			});
			Add("player/{t}/linkdevicetoplayersocial/{socialId}/{platform}", c => {
				Player linked;
				if (!socialIds.TryGetValue(c["platform"] + "/" + c["socialId"], out linked)) return "SocialIDNotFound";
				LinkDevice(c.Form["deviceID"], linked);
				return "OK";
			});
			// An account that another character holds names that character (tier counted from 1).
			Add("player/{t}/associatesocialid/{platform}/{socialId}", c => {
				Player owner;
				if (socialIds.TryGetValue(c["platform"] + "/" + c["socialId"], out owner) && owner != c.Player) {
					return new AssociateSocialIDPayload() { ReturnCode = "AlreadyAssociated", OtherPlayerName = owner.DisplayName, OtherPlayerLevel = owner.DisplayLevel(), OtherPlayerTier = owner.PlayerProgress.Tier + 1 };
				}
				AssociateSocialId(c.Player, c["platform"], c["socialId"]);
				return new AssociateSocialIDPayload() { ReturnCode = "OK" };
			});
			Add("player/{t}/movesocialidtoplayer/{platform}", c => {
				AssociateSocialId(c.Player, c["platform"], c.Form["socialID"]);
				return c.Player;
			});

			// Leaderboards and the other players.
			Add("leaderboard/global", c => Board(players));
			Add("leaderboard/C{continent}", c => Board(players.Where(p => (p.Info.ContinentCode ?? "") == c["continent"])));
			Add("leaderboard/c{country}", c => Board(players.Where(p => (p.Info.CountryCode ?? "") == c["country"])));
			Add("leaderboard/friends/{t}", c => Board(Friends(c.Player, c.Form, players)));
			Add("leaderboard/{view}/{filter}/{t}", c => Leaderboard(c.Player, Enum.Parse<LeaderboardView>(c["view"]), Enum.Parse<LeaderboardFilter>(c["filter"]), c.Form));
			Add("claninfo/{clan}", c => new ClanInfoPayload() {
				clan = ClanOf(c["clan"]),
				members = players.Where(p => p.ClanID == c["clan"]).Select(p => new ClanMemberInfo() { PlayerProfileID = p.PublicProfileID, DisplayName = p.DisplayName }).ToList()
			});
			Add("cardoftheday", c => CardOfTheDay(DateTime.UtcNow));
			Add("player/{t}/votecardofday/{index}", c => {
				var today = DateTime.UtcNow.Date;
				int index = c.Int("index");
				// One vote a day for each player.
				if (index >= 0 && index < 3 && givenOnce.Add(c.Player.id + "/vote/" + today.ToString("yyyy-MM-dd"))) VotesFor(today)[index]++;
				return CardOfTheDay(DateTime.UtcNow);
			});
		}

		string Report(string kind, string body)
		{
			Reports.Enqueue(new KeyValuePair<string, string>(kind, body));
			return "";
		}

		// Login: the device's player, or a new one from the rules' starting hand. The first login of
		// a day moves the login streak and puts that day's login reward in the inbox.
		object Authenticate(Call c)
		{
			var now = DateTime.UtcNow;
			string deviceId = c.Form["deviceID"];
			Player player;
			if (!devices.TryGetValue(deviceId, out player)) {
				player = NewPlayer(deviceId, c.Form.GetValueOrDefault("platform"), now);
				devices[deviceId] = player;
				players.Add(player);
			}
			string token = sessions.FirstOrDefault(pair => pair.Value == player).Key;
			if (token == null) {
				token = Guid.NewGuid().ToString("N");
				sessions[token] = player;
			}

			var stats = player.Stats;
			if (stats.LastLogin.Date != now.Date) {
				stats.ConsecutiveDaysLoggedIn = stats.LastLogin.Date == now.Date.AddDays(-1) ? stats.ConsecutiveDaysLoggedIn + 1 : 1;
				var rewards = MetaRuleset.ConsecutiveLoginDayRewards;
				int day = Math.Min(stats.ConsecutiveDaysLoggedIn - 1, rewards.Count - 1);
				var reward = rewards[day];
				player.Inbox.Entries.Add(new PlayerInboxEntry() {
					id = Guid.NewGuid().ToString("N"), Type = InboxEntryType.DailyLoginBonus, Date = now, DayAward = day,
					GoldAward = reward.GoldAward, GemAward = reward.GemAward, RuneAward = reward.RuneAward,
					ChestAwards = reward.ChestAward > 0 ? new[] { reward.ChestAward } : new int[0],
					ChestAwardTiers = reward.ChestAward > 0 ? new[] { player.PlayerProgress.Tier } : new int[0],
					CardAwards = reward.CardAward > 0 ? new[] { reward.CardAward } : new int[0],
					CardAwardQuantites = reward.CardAward > 0 ? new[] { reward.CardQuantity } : new int[0]
				});
			}
			stats.LoginCount++;
			stats.NextToLastLogin = stats.LastLogin;
			stats.LastLogin = now;
			stats.LastClientVersion = c.Form.GetValueOrDefault("build");
			Tick(player, now);

			bool banned = player.banDays > 0 && player.banStartDate.AddDays(player.banDays) > now;
			return new LoginPayload() {
				Player = player,
				sessionToken = token,
				// The battle the player is in that has not ended, which the game takes up again.
				activeBattleToken = battles.Values.Where(b => b.Header == null && b.Players.Count == 2 && b.Players.Contains(player)).Select(b => b.Token).FirstOrDefault(),
				LoginResult = banned ? "Banned" : "LoggedIn",
				banDays = banned ? player.banDays : 0,
				playerClan = ClanOf(player.ClanID),
				processedActions = new List<ProcessedAction>()
			};
		}

		Player NewPlayer(string deviceId, string platform, DateTime now)
		{
			var rules = MetaRuleset;
			var player = new Player() {
				id = Guid.NewGuid().ToString("N"),
				PublicProfileID = Guid.NewGuid().ToString("N"),
				DisplayName = "NewPlayer",
				AssociatedDeviceHashes = new List<string>() { deviceId },
				AssociatedDevices = new Dictionary<string, DeviceAssociation>() { { deviceId, new DeviceAssociation() { PlatformName = platform } } },
				PlayerProgress = new PlayerProgress() { Gold = serverRules.StartingGold, Gems = serverRules.StartingGems },
				Stats = new PlayerStats() { FirstLogin = now },
				Info = new PlayerInformation(),
				StoreHistory = new PlayerStoreHistory(),
				Identities = new PlayerIdentities(),
				CurrentKingdom = rules.KingdomAwards[0],
				Decks = Enumerable.Range(0, 3).Select(i => new Deck() { SpellCards = rules.StartingHand.SpellCards.ToArray(), TroopCards = rules.StartingHand.TroopCards.ToArray() }).ToList(),
				NextChampionChest = now.AddMinutes(rules.ChestRewardRuleset.ChampionChestMinutes),
				currentActiveTutorial = Tutorial.TutorialFirstMatch,
				PendingDraftRewards = new List<ChestReward>(),
				Season = new SeasonStats() { SeasonId = rules.SeasonRule.SeasonId, RunePoints = rules.SeasonRule.StartingRunePointsByTier[0] }
			};
			if (rules.KingdomAwards[0] != KingdomId.None) player.PlayerProgress.AwardedKingdoms.Add(rules.KingdomAwards[0]);
			foreach (int cardId in rules.StartingHand.Cards) player.PlayerProgress.AddCard(cardId);
			return player;
		}

		// What time alone changes: free chests, the champion chest once its timer runs out, the
		// daily deals and the day's counters. True when the player changed.
		bool Tick(Player player, DateTime now)
		{
			// The store's day is the last day the player was seen.
			if (player.StoreHistory.HistoricalStoreDay != (now.Date - DateTime.UnixEpoch).Days) {
				player.Stats.CardsDonatedToday = player.Stats.DonationGoldEarnedToday = player.Stats.GoldRewardedBattlesToday = 0;
			}
			bool changed = player.ProcessFreeChests(MetaRuleset);
			if (player.ChampionChestCount == 0 && now > player.NextChampionChest) {
				player.UpgradeChampionChest(MetaRuleset);
				changed = true;
			}
			return RestockDeals(player, now, false) || changed;
		}

		object CurrentChallenges(string hash)
		{
			var now = DateTime.UtcNow;
			var active = Challenges.Challenges.Where(rule => rule.StartDate <= now && now < rule.EndDate).ToList();
			string activeHash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(active))));
			// The client keeps its cached copy when the list comes back empty.
			return new CurrentChallengesPayload() { challengeRulesHash = activeHash, minPlayerLevel = Challenges.minPlayerLevel, Challenges = hash == activeHash ? new List<ChallengeRule>() : active };
		}

		// Only an owned card of the slot's kind goes into a deck.
		bool Owns(Player player, int cardId, CardType type)
		{
			var rule = MetaRuleset.GetCardRule(cardId);
			return player.HasCard(cardId) && rule != null && rule.CardType == type;
		}

		#region CHESTS

		// A chest's contents by its rule: gold and cards grow with the tier, the cards drawn from the
		// playable cards the player's tier has unlocked. A draft chest holds its cards back in
		// PendingDraftRewards, three to pick from for each draft, until draftselection.
		ChestOpenPayload OpenChest(Player player, ChestContentsRarityRule chest, int tier, int gemsSpent)
		{
			var pool = MetaRuleset.Cards.Where(rule => MetaRuleset.IsCardPlayable(rule.CardId) && rule.AvailableTier <= player.PlayerProgress.Tier).ToList();
			int count = chest.CardCountBase + chest.CardCountPerTier * tier;
			var reward = new ChestReward() { Gold = chest.GoldMinBase + chest.GoldPerTier * tier, Cards = new List<CardRewardObject>() };
			player.PlayerProgress.Gold += reward.Gold;
			if (chest.Drafts > 0) {
				var draft = new ChestReward() { Cards = new List<CardRewardObject>() };
				for (int i = 0; i < chest.Drafts; i++) {
					foreach (var rule in pool.OrderBy(rule => random.Next()).Take(3)) {
						draft.Cards.Add(new CardRewardObject() { CardId = rule.CardId, Rarity = rule.Rarity, Quantity = Math.Max(1, count / chest.Drafts), NewCard = !player.HasCard(rule.CardId) });
					}
				}
				player.PendingDraftRewards.Add(draft);
			}
			else {
				foreach (var drawn in Enumerable.Range(0, count).Select(i => pool[random.Next(pool.Count)].CardId).GroupBy(cardId => cardId)) {
					reward.Cards.Add(GiveCard(player, drawn.Key, drawn.Count()));
				}
			}
			return new ChestOpenPayload() {
				Player = player, Succeeded = true, Rarity = (ChestRarity)chest.ChestId, ChestId = chest.ChestId, Tier = tier,
				Reward = reward, gemsSpent = gemsSpent, achievementPayloads = new List<AchievementReportPayload>()
			};
		}

		CardRewardObject GiveCard(Player player, int cardId, int quantity)
		{
			bool isNew = !player.HasCard(cardId);
			var card = player.GetCardById(cardId, true);
			card.Quantity += quantity;
			card.TotalReceived += quantity;
			if (isNew) player.Stats.LastNewCardDate = DateTime.UtcNow;
			var rule = MetaRuleset.GetCardRule(cardId);
			return new CardRewardObject() { CardId = cardId, Quantity = quantity, NewCard = isNew, Rarity = rule == null ? Rarity.Common : rule.Rarity };
		}

		ChestOpenPayload Refused(Player player)
		{
			return new ChestOpenPayload() { Player = player, achievementPayloads = new List<AchievementReportPayload>() };
		}

		// A chest opens once unlocked, or sooner for the gems its time left costs.
		object OpenSlotChest(Player player, int slotIndex, bool spendGems)
		{
			var now = DateTime.UtcNow;
			var slot = player.PlayerProgress.CurrentChests[slotIndex];
			if (slot == null) return Refused(player);
			int gems = 0;
			if (!slot.IsUnlocked(MetaRuleset, player, now)) {
				gems = (int)Math.Ceiling(slot.TimeToOpen(MetaRuleset, player, now).TotalMinutes / serverRules.ChestMinutesPerGem);
				if (!spendGems || player.PlayerProgress.Gems < gems) return Refused(player);
				player.PlayerProgress.Gems -= gems;
			}
			player.PlayerProgress.CurrentChests[slotIndex] = null;
			return OpenChest(player, MetaRuleset.GetChestById(slot.Rarity), player.PlayerProgress.Tier, gems);
		}

		object OpenFreeChest(Player player)
		{
			player.ProcessFreeChests(MetaRuleset);
			if (player.FreeChestCount == 0) return Refused(player);
			// A full bank of two stopped the timer; taking one starts it again.
			if (player.FreeChestCount == 2) player.NextFreeChest = DateTime.UtcNow.AddMinutes(MetaRuleset.ChestRewardRuleset.FreeChestMinutes);
			player.FreeChestCount--;
			player.Stats.FreeChestsOpened++;
			return OpenChest(player, MetaRuleset.GetChestById(MetaRuleset.GetChestIDByName("Free")), player.PlayerProgress.Tier, 0);
		}

		object OpenChampionChest(Player player)
		{
			if (player.ChampionChestCount == 0) return Refused(player);
			var chest = MetaRuleset.GetChestById(player.CurrentChampionChestRarity(MetaRuleset));
			player.ChampionChestCount--;
			player.ChampionChestRarityBump = 0;
			player.ChampionChestPoints = 0;
			player.Stats.ChampionChestsOpened++;
			return OpenChest(player, chest, player.PlayerProgress.Tier, 0);
		}

		// A tutorial chest goes once into a free slot, when the rules have it.
		object AwardTutorialChest(Player player, ChestRarity rarity)
		{
			var chest = MetaRuleset.GetChestById((int)rarity);
			int slot = Array.IndexOf(player.PlayerProgress.CurrentChests, null);
			if (chest != null && slot >= 0 && givenOnce.Add(player.id + "/" + rarity)) {
				player.PlayerProgress.CurrentChests[slot] = new ChestSlot() { Rarity = chest.ChestId };
			}
			return player;
		}

		// Each inner list picks, for one pending draft, one of the three cards offered in each round.
		object ApplyDraftChoices(Player player, List<List<int>> choices)
		{
			for (int i = 0; i < choices.Count && player.PendingDraftRewards.Count > 0; i++) {
				var draft = player.PendingDraftRewards[0];
				for (int round = 0; round < choices[i].Count && round * 3 + choices[i][round] < draft.Cards.Count; round++) {
					var picked = draft.Cards[round * 3 + choices[i][round]];
					GiveCard(player, picked.CardId, picked.Quantity);
				}
				player.PendingDraftRewards.RemoveAt(0);
			}
			return new APIPlayerPayload() { Player = player };
		}

		object RemoveInboxMessage(Player player, string messageId)
		{
			var entry = player.Inbox.Entries.Find(check => check.id == messageId);
			var payload = new RemoveInboxMessagePayload();
			if (entry == null) {
				payload.Player = player;
				payload.ErrorMessage = "MessageNotFound";
				return payload;
			}
			player.Inbox.Entries.Remove(entry);
			player.Season.RunePoints += entry.RuneAward;
			Reward(player, payload, entry.GoldAward, entry.GemAward, 0,
				(entry.CardAwards ?? new int[0]).Select((cardId, i) => new KeyValuePair<int, int>(cardId, entry.CardAwardQuantites[i])),
				(entry.ChestAwards ?? new int[0]).Select((chestId, i) => new GenericChestAward() { ChestId = chestId, ChestTier = entry.ChestAwardTiers[i] }));
			payload.Succeeded = true;
			return payload;
		}

		// Pays an award into the player and tells it in the payload.
		void Reward(Player player, GenericRewardPayload payload, int gold, int gems, int dust, IEnumerable<KeyValuePair<int, int>> cards, IEnumerable<GenericChestAward> chests)
		{
			var progress = player.PlayerProgress;
			progress.Gold += gold;
			progress.Gems += gems;
			progress.CraftingDust += dust;
			payload.Player = player;
			payload.GoldAwarded += gold;
			payload.GemsAwarded += gems;
			payload.DustAwarded += dust;
			payload.CardPayloads = payload.CardPayloads ?? new List<CardRewardObject>();
			payload.ChestPayloads = payload.ChestPayloads ?? new List<ChestOpenPayload>();
			payload.AchievementPayloads = payload.AchievementPayloads ?? new List<AchievementReportPayload>();
			foreach (var card in cards ?? new KeyValuePair<int, int>[0]) payload.CardPayloads.Add(GiveCard(player, card.Key, card.Value));
			foreach (var chest in chests ?? new GenericChestAward[0]) {
				payload.ChestPayloads.Add(OpenChest(player, MetaRuleset.GetChestById(chest.ChestId), chest.UsePlayerTier ? progress.Tier : chest.ChestTier, 0));
			}
		}

		#endregion

		#region STORE

		// Takes a price in its currency; with useGems, gems make up the gold the player lacks and all
		// the gold goes, as in Player.LevelUpCard. A store (SKU) price is not paid on this path.
		bool Pay(Player player, PurchaseType type, int price, bool useGems, out int goldSpent, out int gemsSpent)
		{
			var progress = player.PlayerProgress;
			goldSpent = gemsSpent = 0;
			if (type == PurchaseType.Free) return true;
			if (type == PurchaseType.Gems) {
				if (progress.Gems < price) return false;
				progress.Gems -= gemsSpent = price;
				return true;
			}
			if (type != PurchaseType.Gold) return false;
			if (progress.Gold >= price) {
				progress.Gold -= goldSpent = price;
				return true;
			}
			int gems = MetaRuleset.StoreRules.GemsRequiredForGoldBalance(price, progress);
			if (!useGems || progress.Gems < gems) return false;
			goldSpent = progress.Gold;
			gemsSpent = gems;
			progress.Gold = 0;
			progress.Gems -= gems;
			return true;
		}

		// A new day brings new deals, one from each slot the player's level has unlocked, drawn by
		// the slot's weights; a refresh draws them again.
		bool RestockDeals(Player player, DateTime now, bool refresh)
		{
			int today = (now.Date - DateTime.UnixEpoch).Days;
			if (!refresh && player.StoreHistory.HistoricalStoreDay == today && player.StoreContents.DailyDeals != null) return false;
			if (player.StoreHistory.HistoricalStoreDay != today) {
				player.StoreDealState = new PlayerStoreDealState() {
					CanRefreshDeals = serverRules.DealRefreshesPerDay > 0,
					NumberOfDealRefreshesLeftToday = serverRules.DealRefreshesPerDay,
					GemCostToRefreshDeals = serverRules.DealRefreshGemCost
				};
			}
			player.StoreHistory.HistoricalStoreDay = today;
			player.StoreContents.DailyDeals = serverRules.DailyDealSlots.Where(slot => slot.SlotUnlockLevel <= player.PlayerProgress.Level)
				.Select(slot => slot.GetDailyDeal(player)).Where(rule => rule != null).Select(rule => Deal(player, rule)).ToArray();
			return true;
		}

		DailyDeal Deal(Player player, DailyDealRule rule)
		{
			var deal = new DailyDeal() {
				PurchaseType = rule.PurchaseType, DealType = rule.Type, Quantity = rule.Quantity, Price = rule.Price,
				SKU = rule.SKU, ChestId = rule.ChestId, ChestPrestigeTier = player.PlayerProgress.Tier, CardId = rule.SpecificCardId
			};
			if (deal.GrantsCard && rule.Type != DailyDealType.SpecificCard) {
				bool universal = rule.Type == DailyDealType.UniversalCard;
				var pool = MetaRuleset.Cards.Where(card => card.Rarity == rule.DealCardRarity && card.AvailableTier <= player.PlayerProgress.Tier
					&& (universal ? card.CardType == CardType.Universal : MetaRuleset.IsCardPlayable(card.CardId))).ToList();
				deal.CardId = pool.Count > 0 ? pool[random.Next(pool.Count)].CardId : 0;
			}
			return deal;
		}

		// Buys the daily deal in the slot as offered: a card deal must be for the card asked, and
		// every deal for its quantity.
		object PurchaseDeal(Player player, int cardId, int quantity, int slot, bool useGems)
		{
			var payload = new PurchaseCardPayload() { Player = player };
			var deals = player.StoreContents.DailyDeals ?? new DailyDeal[0];
			if (slot < 0 || slot >= deals.Length) return payload;
			var deal = deals[slot];
			int gold, gems;
			if (deal.Purchased || (deal.GrantsCard && deal.CardId != cardId) || quantity != deal.Quantity || !Pay(player, deal.PurchaseType, deal.Price, useGems, out gold, out gems)) return payload;
			var progress = player.PlayerProgress;
			switch (deal.DealType) {
				case DailyDealType.Dust: progress.CraftingDust += deal.Quantity; break;
				case DailyDealType.Gold: progress.Gold += deal.Quantity; break;
				case DailyDealType.Gems: progress.Gems += deal.Quantity; break;
				case DailyDealType.Runes: player.Season.RunePoints += deal.Quantity; break;
				case DailyDealType.Chest: OpenChest(player, MetaRuleset.GetChestById(deal.ChestId), deal.ChestPrestigeTier, gems); break;
				default: GiveCard(player, deal.CardId, deal.Quantity); break;
			}
			deal.Purchased = true;
			payload.Succeeded = true;
			payload.goldSpent = gold;
			payload.gemsSpent = gems;
			return payload;
		}

		// Gold packages are paid in gems at the store's gold-per-gem rate.
		object PurchaseGold(Player player, int item)
		{
			var payload = new PurchaseGoldPayload() { Player = player };
			if (item < 1 || item > serverRules.GoldPackages.Count) return payload;
			int gold = serverRules.GoldPackages[item - 1];
			int gems = (int)Math.Ceiling(gold / (double)MetaRuleset.StoreRules.GoldPerGem);
			if (player.PlayerProgress.Gems < gems) return payload;
			player.PlayerProgress.Gems -= gems;
			player.PlayerProgress.Gold += gold;
			player.Stats.GoldBought += gold;
			payload.Succeeded = true;
			payload.GoldAmount = gold;
			payload.gemsSpent = gems;
			return payload;
		}

		object PurchaseChest(Player player, ChestRarity rarity)
		{
			int price;
			ChestContentsRarityRule chest;
			if (!serverRules.ChestGemPrices.TryGetValue(rarity, out price) || !MetaRuleset.ChestRewardRuleset.ChestRewards.TryGetValue(rarity, out chest) || player.PlayerProgress.Gems < price) {
				return Refused(player);
			}
			player.PlayerProgress.Gems -= price;
			player.Stats.ChestsBought++;
			return OpenChest(player, chest, player.PlayerProgress.Tier, price);
		}

		object PurchaseGems(Player player, string storeItemId, string verificationData)
		{
			var payload = new PurchaseGemsPayload() { Player = player };
			int package = MetaRuleset.StoreRules.GemIAPIDs.IndexOf(storeItemId);
			if (package < 0 || package >= serverRules.GemPackages.Count || !VerifyReceipt(storeItemId, verificationData)) {
				payload.ErrorMessage = "The store could not confirm this purchase.";
				return payload;
			}
			payload.GemAmount = serverRules.GemPackages[package];
			player.PlayerProgress.Gems += payload.GemAmount;
			player.Stats.GemsBought += payload.GemAmount;
			payload.Succeeded = true;
			return payload;
		}

		// An offer on the track is paid in its currency (quantity is the price), or through the
		// store; what it gives is the mega offer rule of the same code.
		object PurchaseOffer(Player player, string track, string offerCode, bool spendGems, string verificationData)
		{
			var payload = new PurchaseOfferPayload() { Player = player, AchievementPayloads = new List<AchievementReportPayload>() };
			var offer = player.OfferState.GetCurrentOffer(track);
			if (offer == null || offer.Offer != offerCode) {
				payload.ErrorMessage = "This offer is no longer available.";
				return payload;
			}
			int gold = 0, gems = 0;
			bool paid = offer.Type == CurrentOffer.OfferPurchaseType.IAP ? VerifyReceipt(offer.IAPSKU, verificationData)
				: Pay(player, offer.Type == CurrentOffer.OfferPurchaseType.Coin ? PurchaseType.Gold : offer.Type == CurrentOffer.OfferPurchaseType.Gem ? PurchaseType.Gems : PurchaseType.Free, offer.quantity, spendGems, out gold, out gems);
			if (!paid) {
				payload.ErrorMessage = "The purchase could not be paid.";
				return payload;
			}
			var rule = MetaRuleset.StoreRules.GetMegaOfferRule(offerCode);
			if (rule != null) Reward(player, payload, rule.GoldAward, rule.GemAward, rule.DustAward, (rule.CardAward ?? new Dictionary<CardId, int>()).Select(pair => new KeyValuePair<int, int>((int)pair.Key, pair.Value)), rule.ChestAwards);
			Bought(player.OfferState, offerCode);
			payload.Succeeded = true;
			payload.GoldSpent = gold;
			payload.GemsSpent = gems;
			return payload;
		}

		// A bought offer leaves its track for the previous offers and goes into the history.
		static void Bought(OfferState state, string offerCode)
		{
			var history = state.OfferHistory.Find(entry => entry.Offer == offerCode);
			if (history == null) state.OfferHistory.Add(history = new OfferHistory() { Offer = offerCode });
			history.Bought++;
			history.LastBought = DateTime.UtcNow;
			foreach (var track in state.CurrentOffers.Where(pair => pair.Value.Offer == offerCode).Select(pair => pair.Key).ToList()) {
				state.PreviousOffers[track] = state.CurrentOffers[track];
				state.CurrentOffers.Remove(track);
			}
		}

		// A player qualifies for each offer of the rules not held or bought before; a new one goes
		// on a free offer track, priced as the rule says. The client keeps its player on an empty
		// answer.
		object NewOffers(Player player)
		{
			var state = player.OfferState;
			var held = state.CurrentOffers.Values.Concat(state.PreviousOffers.Values).Select(offer => offer.Offer).Concat(state.OfferHistory.Where(entry => entry.Bought > 0).Select(entry => entry.Offer)).ToList();
			bool given = false;
			foreach (var rule in MetaRuleset.StoreRules.MegaOffers.Where(rule => !held.Contains(rule.OfferCode))) {
				string track = Enumerable.Range(1, OfferState.OfferTracks).Select(i => "shopa" + i).FirstOrDefault(free => !state.CurrentOffers.ContainsKey(free));
				if (track == null) break;
				state.CurrentOffers[track] = new CurrentOffer() {
					Offer = rule.OfferCode, Track = track, IAPSKU = rule.StoreId, StartRun = DateTime.UtcNow,
					Type = rule.PurchaseType == OfferPurchaseType.SKU ? CurrentOffer.OfferPurchaseType.IAP : rule.PurchaseType == OfferPurchaseType.Gems ? CurrentOffer.OfferPurchaseType.Gem : CurrentOffer.OfferPurchaseType.Coin,
					quantity = rule.PurchaseType == OfferPurchaseType.Gold ? rule.GoldCost : rule.GemCost
				};
				given = true;
			}
			return given ? (object)player : "";
		}

		object PurchaseMegaOffer(Player player, string offerId, string verificationData)
		{
			var payload = new MegaOfferPayload() { Player = player, AchievementPayloads = new List<AchievementReportPayload>() };
			var rule = MetaRuleset.StoreRules.GetMegaOfferRule(offerId) ?? MetaRuleset.StoreRules.GetMegaOfferRuleBySKU(offerId);
			int gold = 0, gems = 0;
			bool paid = rule != null && (rule.PurchaseType == OfferPurchaseType.SKU ? VerifyReceipt(rule.StoreId, verificationData)
				: Pay(player, rule.PurchaseType == OfferPurchaseType.Gold ? PurchaseType.Gold : PurchaseType.Gems, rule.PurchaseType == OfferPurchaseType.Gold ? rule.GoldCost : rule.GemCost, false, out gold, out gems));
			if (!paid) {
				payload.ErrorMessage = "The purchase could not be paid.";
				return payload;
			}
			Reward(player, payload, rule.GoldAward, rule.GemAward, rule.DustAward, (rule.CardAward ?? new Dictionary<CardId, int>()).Select(pair => new KeyValuePair<int, int>((int)pair.Key, pair.Value)), rule.ChestAwards);
			Bought(player.OfferState, rule.OfferCode);
			payload.Succeeded = true;
			payload.LocalPrice = rule.PurchaseType == OfferPurchaseType.SKU ? Math.Round(rule.ApproxUSD, 2) : 0;
			payload.GoldSpent = gold;
			payload.GemsSpent = gems;
			return payload;
		}

		object RefreshDeals(Player player)
		{
			var state = player.StoreDealState;
			var payload = new RefreshDealsPayload() { Player = player };
			if (!state.CanRefreshDeals || state.NumberOfDealRefreshesLeftToday <= 0 || player.PlayerProgress.Tier < state.TierToUnlockFeature || player.PlayerProgress.Gems < state.GemCostToRefreshDeals) return payload;
			player.PlayerProgress.Gems -= state.GemCostToRefreshDeals;
			state.NumberOfDealRefreshesLeftToday--;
			state.CanRefreshDeals = state.NumberOfDealRefreshesLeftToday > 0;
			state.LastTimePlayerRefreshedDeals = DateTime.UtcNow;
			RestockDeals(player, DateTime.UtcNow, true);
			payload.Succeeded = true;
			return payload;
		}

		// Dust and gold make copies of a card, universal cards of its rarity stand in for copies,
		// and salvage turns copies into dust, all by the rarity's crafting rule.
		object Craft(Player player, int cardId, CraftingType type, int count)
		{
			var payload = new CraftingPayload() { Player = player, CraftType = type };
			var cardRule = MetaRuleset.GetCardRule(cardId);
			var progress = player.PlayerProgress;
			if (cardRule == null || count <= 0 || progress.Level < MetaRuleset.CraftingRules.UnlockLevel) {
				payload.ErrorMessage = "CraftingUnavailable";
				return payload;
			}
			var rule = MetaRuleset.CraftingRules.craftingRarityRules[(int)cardRule.Rarity];
			if (type == CraftingType.Salvage) {
				var card = player.GetCardById(cardId, false);
				if (card == null || card.Quantity < count) {
					payload.ErrorMessage = "NotEnoughCards";
					return payload;
				}
				card.Quantity -= count;
				payload.CardsSalvaged = count;
				payload.DustGained = Enumerable.Range(0, count).Sum(i => random.Next(rule.MinDustFromSalvage, rule.MaxDustFromSalvage + 1));
				progress.CraftingDust += payload.DustGained;
			}
			else if (type == CraftingType.Dust) {
				if (count > player.GetMaximumCraftableCardCount(MetaRuleset, cardId) || progress.CraftingDust < rule.DustToCraft * count || progress.Gold < rule.GoldToCraft * count) {
					payload.ErrorMessage = "NotEnoughResources";
					return payload;
				}
				progress.CraftingDust -= payload.DustConsumed = rule.DustToCraft * count;
				progress.Gold -= payload.GoldConsumed = rule.GoldToCraft * count;
				payload.cardAward = GiveCard(player, cardId, count);
			}
			else {
				var universal = player.GetUniversalCardProgress(cardRule.Rarity);
				if (universal == null || universal.Quantity < count) {
					payload.ErrorMessage = "NotEnoughUniversalCards";
					return payload;
				}
				universal.Quantity -= count;
				payload.UniversalCardsConsumbed = count;
				payload.cardAward = GiveCard(player, cardId, count);
			}
			payload.Succeeded = true;
			return payload;
		}

		#endregion

		#region RUNES

		object CollectRuneRankAward(Player player, RuneRank rank)
		{
			var payload = new GenericRewardPayload() { Player = player, CardPayloads = new List<CardRewardObject>(), ChestPayloads = new List<ChestOpenPayload>(), AchievementPayloads = new List<AchievementReportPayload>() };
			var awards = MetaRuleset.SeasonRule.RuneRankCompleteAwards;
			if (!player.IsRuneRankAwardAvailable(MetaRuleset, rank) || (int)rank >= awards.Count) return payload;
			player.Season.RankCompleteAwardCollected.Add(rank);
			var parts = awards[(int)rank].Parts;
			Func<AwardType, int> total = type => parts.Where(part => part.Type == type).Sum(part => part.AwardCount);
			Reward(player, payload, total(AwardType.Gold), total(AwardType.Gems), total(AwardType.Dust),
				parts.Where(part => part.Type == AwardType.Card).Select(part => new KeyValuePair<int, int>(part.AwardId, part.AwardCount)),
				parts.Where(part => part.Type == AwardType.Chest).SelectMany(part => Enumerable.Repeat(new GenericChestAward() { ChestId = part.AwardId, UsePlayerTier = true }, part.AwardCount)));
			player.AddExperience(MetaRuleset, total(AwardType.Experience));
			player.AddVictoryPoints(MetaRuleset, null, total(AwardType.VictoryPoints));
			player.Season.RunePoints += total(AwardType.RunePoints);
			return payload;
		}

		// Rune points given to one of the clan's runes; a player without a clan has none to give to.
		// The rune's costs are the clan's running totals: the first unlocks it for every member, each
		// further one raises its level.
		object SpendRunePoints(Player player, int runeId, int points)
		{
			var clan = ClanOf(player.ClanID);
			var rune = clan == null ? null : clan.Season.Runes.Find(check => check.RuneId == runeId);
			if (rune != null && points > 0 && player.Season.RunePoints >= points) {
				player.Season.RunePoints -= points;
				player.Season.RunePointsSpent += points;
				player.Stats.TotalRuneContribution += points;
				rune.RunePointsSpent += points;
				rune.RuneContributions[player.PublicProfileID] = rune.RuneContributions.GetValueOrDefault(player.PublicProfileID) + points;
				int reached = MetaRuleset.SeasonRule.RuneInfo.First(info => info.RuneId == runeId).Cost.Count(cost => cost <= rune.RunePointsSpent);
				rune.Unlocked = reached > 0;
				rune.Level = Math.Max(0, reached - 1);
				foreach (var member in players.Where(p => rune.Unlocked && p.ClanID == clan.id)) {
					var stat = member.Season.Runes.Find(check => check.RuneId == runeId);
					if (stat == null) member.Season.Runes.Add(stat = new RuneStat() { RuneId = runeId });
					stat.Level = rune.Level;
				}
			}
			return player;
		}

		// A clan, kept from the first time it is asked for, with the season's clan runes.
		Clan ClanOf(string clanId)
		{
			if (string.IsNullOrEmpty(clanId)) return null;
			Clan clan;
			if (!Clans.TryGetValue(clanId, out clan)) {
				Clans[clanId] = clan = new Clan() { id = clanId };
				clan.Season.SeasonId = MetaRuleset.SeasonRule.SeasonId;
				clan.Season.Runes = MetaRuleset.SeasonRule.RuneInfo.Where(info => info.Rank == RuneRank.Clan).Select(info => new ClanRuneStat() { RuneId = info.RuneId, RuneContributions = new Dictionary<string, int>() }).ToList();
			}
			return clan;
		}

		// One copy given to a clan mate's open request; the giver earns the rarity's gold, within
		// the day's limit for the giver's tier.
		object DonateCard(Player player, string requestId)
		{
			var payload = new ProcessActionQueuePayload() { Player = player, ProcessedActions = new List<ProcessedAction>() };
			Tick(player, DateTime.UtcNow);
			ClanMessage request;
			if (!DonationRequests.TryGetValue(requestId, out request) || request.ClanId != player.ClanID || request.InitiatingPlayer == player.PublicProfileID || request.TotalDonated >= request.TotalAllowed) return payload;
			var card = player.GetCardById(request.CardRequest, false);
			var rarity = MetaRuleset.GetCardRule(request.CardRequest).Rarity;
			if (card == null || card.Quantity < 1 || !player.CanDonateCard(MetaRuleset, rarity)) return payload;
			var clanRules = MetaRuleset.clanRuleset;
			int gold = new Dictionary<Rarity, int>() {
				{ Rarity.Common, clanRules.commonCardDonationGoldReward }, { Rarity.Uncommon, clanRules.uncommonCardDonationGoldReward }, { Rarity.Rare, clanRules.rareCardDonationGoldReward },
				{ Rarity.Heroic, clanRules.heroicCardDonationGoldReward }, { Rarity.Titan, clanRules.titanCardDonationGoldReward }
			}[rarity];
			card.Quantity--;
			var requester = players.Find(check => check.PublicProfileID == request.InitiatingPlayer);
			if (requester != null) {
				requester.GetCardById(request.CardRequest, true).Quantity++;
				requester.Stats.TotalDonationsRecieved++;
			}
			request.TotalDonated++;
			player.PlayerProgress.Gold += gold;
			player.Stats.DonationGoldEarnedToday += gold;
			player.Stats.CardsDonatedToday++;
			player.Stats.TotalDonated++;
			player.Stats.WeeklyDonated++;
			player.Season.CardsDonated++;
			payload.ProcessedActions.Add(new ProcessedAction() { donationGoldReward = gold, donationRequestID = requestId });
			return payload;
		}

		#endregion

		#region BATTLES

		// Pairs the player with one waiting in the same bracket, or makes them the one who waits.
		object JoinBattle(Player player, string bracket)
		{
			var battle = battles.Values.FirstOrDefault(b => b.Header == null && b.Bracket == bracket && b.Players.Contains(player))
				?? battles.Values.FirstOrDefault(b => b.Header == null && b.Bracket == bracket && b.Players.Count == 1);
			if (battle == null) {
				battle = new Battle() { Token = Guid.NewGuid().ToString("N"), Bracket = bracket };
				battles[battle.Token] = battle;
			}
			if (!battle.Players.Contains(player)) battle.Players.Add(player);
			return TokenPayload(battle);
		}

		// While a battle waits for its second player, the client widens the search at an interval.
		BattleTokenPayload TokenPayload(Battle battle)
		{
			bool waiting = battle.Players.Count < 2;
			return new BattleTokenPayload() { battleToken = battle.Token, isCancelable = waiting, increaseRangeRequestInterval = waiting ? serverRules.MatchmakingIncreaseSeconds : 0 };
		}

		// A challenge battle needs an unfinished challenge; a ready rune is taken along into the
		// player's battle profile when the challenge's rule allows runes, and its cooldown starts
		// when the battle reports it used.
		object JoinChallengeBattle(Player player, int runeId)
		{
			var state = player.ChallengeState;
			if (state.id == null || state.Complete) return NotFound;
			var payload = (BattleTokenPayload)JoinBattle(player, Challenge);
			var runeRule = MetaRuleset.GetRuneRule(runeId);
			if (Challenges.FindChallenge(state.id).allowRune && runeRule != null && player.IsRuneReady(runeRule, runeId, DateTime.UtcNow)) battles[payload.battleToken].Runes[player] = runeId;
			return payload;
		}

		// Pays each side of an ended battle once: ladder battles move the victory points, and a win
		// brings the tier's gold and the next chest of the rotation; challenge battles count towards
		// the challenge and its one-time rewards.
		object MatchReward(Player player, string matchGUID)
		{
			var payload = new PlayerBattleRewardPayload() { Player = player };
			Battle battle;
			if (!battles.TryGetValue(matchGUID, out battle) || battle.Header == null || !battle.Players.Contains(player) || battle.Rewarded.Contains(player)) return payload;
			battle.Rewarded.Add(player);
			var now = DateTime.UtcNow;
			int side = battle.Players.IndexOf(player);
			var header = battle.Header;
			bool won = (int)header.winningPlayer == side + 1, draw = header.winningPlayer == WinningPlayer.Draw;
			payload.DestructionPoints = header.playerDestructionPoints[side];

			var stats = player.Stats;
			stats.TotalGames++;
			stats.AlltimeBattles++;
			stats.LastBattle = now;
			stats.Wins += won ? 1 : 0;
			stats.WeeklyWins += won ? 1 : 0;
			stats.Draws += draw ? 1 : 0;
			stats.Losses += won || draw ? 0 : 1;
			stats.CurrentWinStreak = won ? stats.CurrentWinStreak + 1 : 0;
			stats.CurrentDrawStreak = draw ? stats.CurrentDrawStreak + 1 : 0;
			stats.CurrentLossStreak = won || draw ? 0 : stats.CurrentLossStreak + 1;
			stats.CurrentNonWinStreak = won ? 0 : stats.CurrentNonWinStreak + 1;
			if (won) stats.LastWin = now;

			if (battle.Bracket == Challenge) {
				ChallengeResult(player, won);
				return payload;
			}
			payload.TierChanged = player.AddVictoryPoints(MetaRuleset, null, header.playerVictoryPointDelta[side]);
			if (!won) return payload;
			var goldByTier = BattleRuleset.WonMatchGoldRewardByTier;
			player.PlayerProgress.Gold += goldByTier[Math.Min(player.PlayerProgress.Tier, goldByTier.Count - 1)];
			stats.GoldRewardedBattlesToday++;
			int slot = Array.IndexOf(player.PlayerProgress.CurrentChests, null);
			var rotation = MetaRuleset.ChestRewardRuleset.ChestRotation;
			if (slot >= 0) {
				player.PlayerProgress.CurrentChests[slot] = new ChestSlot() { Rarity = MetaRuleset.ChestRewardRuleset.ChestRewards[rotation[stats.ChestsWon % rotation.Count]].ChestId };
				stats.ChestsWon++;
			}
			// Wins while a champion chest waits raise its rarity.
			var required = MetaRuleset.ChestRewardRuleset.ChampionUpgradePointsRequired;
			player.ChampionChestPoints++;
			if (player.ChampionChestCount > 0 && player.ChampionChestRarityBump < required.Count && player.ChampionChestPoints >= required[player.ChampionChestRarityBump]) {
				player.UpgradeChampionChest(MetaRuleset);
			}
			return payload;
		}

		// A battle profile carries the rune its open battle was joined with, at the player's level.
		object Profile(string publicProfileId, bool battleProfile = false)
		{
			var player = players.Find(check => check.PublicProfileID == publicProfileId);
			if (player == null) return NotFound;
			var profile = player.GetPlayerProfile(MetaRuleset);
			var battle = battles.Values.FirstOrDefault(b => battleProfile && b.Header == null && b.Runes.ContainsKey(player));
			if (battle != null) {
				profile.ActiveDeck.RuneId = battle.Runes[player];
				profile.ActiveDeck.RuneLevel = player.GetRuneLevel(profile.ActiveDeck.RuneId);
			}
			return profile;
		}

		#endregion

		#region CHALLENGES

		object JoinChallenge(Player player, string challengeId)
		{
			var payload = new JoinChallengePayload() { Player = player };
			var now = DateTime.UtcNow;
			var rule = Challenges.Challenges.Find(check => check.Id == challengeId && check.StartDate <= now && now < check.EndDate);
			var state = player.ChallengeState;
			var entries = player.ChallengeHistory.ChallengeEntryCount;
			int entered;
			entries.TryGetValue(challengeId, out entered);
			if (rule != null) payload.EntryFee = rule.FirstEntryFree && entered == 0 ? 0 : rule.GemEntryFee;
			if (rule == null) payload.ErrorMessage = "ChallengeUnavailable";
			else if (state.id != null && !state.Complete) payload.ErrorMessage = "AlreadyInChallenge";
			else if (player.PlayerProgress.Gems < payload.EntryFee) payload.ErrorMessage = "NotEnoughGems";
			if (payload.ErrorMessage != null) return payload;
			player.PlayerProgress.Gems -= payload.EntryFee;
			entries[challengeId] = entered + 1;
			player.ChallengeState = new ChallengeState() { id = challengeId };
			payload.Succeeded = true;
			return payload;
		}

		// Counts a challenge battle; reaching the wins of a one-time reward pays it, once.
		void ChallengeResult(Player player, bool won)
		{
			var state = player.ChallengeState;
			var rule = Challenges.FindChallenge(state.id);
			if (state.Complete || rule == null) return;
			state.Wins += won ? 1 : 0;
			state.Losses += won ? 0 : 1;
			state.Complete = state.Wins >= rule.MaxWins || state.Losses >= rule.MaxLosses;
			var claimed = player.ChallengeHistory.ClaimedChallengeRewards;
			foreach (var reward in rule.OneTimeRewards ?? new List<OneTimeChallengeRewardRule>()) {
				string key = rule.Id + "/" + reward.WinsRequired;
				if (state.Wins < reward.WinsRequired || claimed.Contains(key)) continue;
				claimed.Add(key);
				Reward(player, new GenericRewardPayload(), reward.GoldAward, reward.GemAward, reward.DustAward, reward.CardAward, reward.ChestAwards);
			}
		}

		// The chest of a finished challenge, one tier for each win.
		object OpenChallengeChest(Player player)
		{
			var state = player.ChallengeState;
			var rule = state.id == null ? null : Challenges.FindChallenge(state.id);
			if (rule == null || !state.Complete) return Refused(player);
			player.ChallengeState = new ChallengeState();
			return OpenChest(player, rule.ChestContents, state.Wins, 0);
		}

		#endregion

		#region SOCIAL

		// The account leaves the character that held it.
		void AssociateSocialId(Player player, string platform, string socialId)
		{
			Player holder;
			if (socialIds.TryGetValue(platform + "/" + socialId, out holder)) SetSocialHash(holder, platform, null);
			socialIds[platform + "/" + socialId] = player;
			SetSocialHash(player, platform, socialId);
		}

		static void SetSocialHash(Player player, string platform, string hash)
		{
			if (platform.StartsWith("Facebook")) player.Identities.FacebookHash = hash;
			else if (platform.StartsWith("GameCenter")) player.Identities.GameCenterHash = hash;
			else if (platform.StartsWith("GooglePlay")) player.Identities.GooglePlayHash = hash;
		}

		// The device logs in to the linked player from now on: it is listed among that player's
		// devices and no longer among those of the player it left.
		void LinkDevice(string deviceId, Player player)
		{
			Player left;
			DeviceAssociation association = null;
			if (devices.TryGetValue(deviceId, out left)) {
				left.AssociatedDeviceHashes.Remove(deviceId);
				left.AssociatedDevices.Remove(deviceId, out association);
			}
			devices[deviceId] = player;
			if (!player.AssociatedDeviceHashes.Contains(deviceId)) player.AssociatedDeviceHashes.Add(deviceId);
			player.AssociatedDevices[deviceId] = association ?? new DeviceAssociation();
		}

		// Rows as the leaderboard screens read them, best first.
		static JArray Board(IEnumerable<Player> ranked)
		{
			return new JArray(ranked.OrderByDescending(p => p.PlayerProgress.VictoryPoints).Select(p => new JObject() {
				["PublicProfileID"] = p.PublicProfileID, ["DisplayName"] = p.DisplayName, ["VictoryPoints"] = p.PlayerProgress.VictoryPoints,
				["Tier"] = p.PlayerProgress.Tier, ["Level"] = p.PlayerProgress.Level, ["ClanID"] = p.ClanID, ["ClanName"] = p.ClanName
			}));
		}

		// The player and those whose social ids are among the friend ids sent (a JSON array in the
		// "friends" field).
		IEnumerable<Player> Friends(Player player, Dictionary<string, string> form, IEnumerable<Player> among)
		{
			string sent;
			var friendIds = form.TryGetValue("friends", out sent) ? JsonConvert.DeserializeObject<List<string>>(sent) : new List<string>();
			var friends = socialIds.Where(pair => friendIds.Contains(pair.Key.Substring(pair.Key.IndexOf('/') + 1))).Select(pair => pair.Value);
			return among.Where(p => p == player || friends.Contains(p));
		}

		// No season has ended on this server, so the last season's board is empty; clans score the
		// victory points of their members.
		JArray Leaderboard(Player player, LeaderboardView view, LeaderboardFilter filter, Dictionary<string, string> form)
		{
			var ranked = players.Where(p => filter == LeaderboardFilter.Global
				|| (filter == LeaderboardFilter.Regional ? p.Info.ContinentCode == player.Info.ContinentCode : p.Info.CountryCode == player.Info.CountryCode));
			switch (view) {
				case LeaderboardView.Friends:
					return Board(Friends(player, form, ranked));
				case LeaderboardView.Clans:
					return new JArray(ranked.Where(p => !string.IsNullOrEmpty(p.ClanID)).GroupBy(p => p.ClanID).OrderByDescending(clan => clan.Sum(p => p.PlayerProgress.VictoryPoints))
						.Select(clan => new JObject() { ["id"] = clan.Key, ["Name"] = clan.First().ClanName, ["Score"] = clan.Sum(p => p.PlayerProgress.VictoryPoints) }));
				case LeaderboardView.LastSeason:
					return new JArray();
				default:
					return Board(ranked);
			}
		}

		/// <summary>
		/// The votes cast on a day for each of its three options, in the server's order.
		/// </summary>
		public int[] VotesFor(DateTime day)
		{
			int[] votes;
			if (!cardOfDayVotes.TryGetValue(day, out votes)) cardOfDayVotes[day] = votes = new int[3];
			return votes;
		}

		// Each day offers three playable cards to vote on, drawn by the day; the card of the day is
		// the one most voted for the day before, the first of that day's three on no votes.
		CardOfTheDayPayload CardOfTheDay(DateTime now)
		{
			Func<DateTime, int[]> options = day => {
				var dayRandom = new Random((day - DateTime.UnixEpoch).Days);
				return MetaRuleset.Cards.Where(rule => MetaRuleset.IsCardPlayable(rule.CardId)).OrderBy(rule => dayRandom.Next()).Take(3).Select(rule => rule.CardId).ToArray();
			};
			var yesterday = now.Date.AddDays(-1);
			var votes = VotesFor(yesterday);
			int winner = Array.IndexOf(votes, votes.Max());
			return new CardOfTheDayPayload() { CardOfTheDay = options(yesterday)[winner], CardsToVoteForTomorrow = options(now.Date), TimeStamp = now };
		}

		#endregion
	}

	/// <summary>
	/// The server's own rules, which the client never sees (data/server.json): what a new player
	/// starts with, store packages and prices, the chest speed-up, ladder points and the daily deals.
	/// </summary>
	public class ServerRules
	{
		public int StartingGold { get; set; }
		public int StartingGems { get; set; }
		/// <summary>
		/// The oldest client version the version check lets play.
		/// </summary>
		public string MinimumClientVersion { get; set; } = "0.0";
		public int TutorialGems { get; set; }
		/// <summary>
		/// Gold of each gold package, from GoldStoreItem1 on.
		/// </summary>
		public List<int> GoldPackages { get; set; } = new List<int>();
		/// <summary>
		/// Gems of each store gem package, in the order of StoreRules.GemIAPIDs.
		/// </summary>
		public List<int> GemPackages { get; set; } = new List<int>();
		public Dictionary<ChestRarity, int> ChestGemPrices { get; set; } = new Dictionary<ChestRarity, int>();
		public double ChestMinutesPerGem { get; set; } = 1;
		public int VictoryPointsPerWin { get; set; }
		public int VictoryPointsPerLoss { get; set; }
		public int MatchmakingIncreaseSeconds { get; set; }
		public int DealRefreshesPerDay { get; set; }
		public int DealRefreshGemCost { get; set; }
		public List<DailyDealSlotRule> DailyDealSlots { get; set; } = new List<DailyDealSlotRule>();
	}
}
