// Stand-in for the game's data server (WebSocialConfig.server), which WebSocial talks to with WWW and WWWForm: a
// small HTTP server on 127.0.0.1 only, on a port the caller picks, that a test or the start starts and stops.
// It answers the paths WebSocial calls (with one leading slash, a doubled one or none, as WebSocial joins them):
// user/login, user/register, user/renew_token, user/save, user/redeem_diamonds, user/collect_referer_bonuses,
// user/forgot_password_service, version, scores/load and scores/save. It keeps what it is sent and answers from
// that: no user or score exists until a caller adds it. Replies are JSON objects carrying "success" or "errorNice",
// with every number written as a JSON string, as WebSocial parses them; scores/load answers plain text lines
// rank:formatted:board:userID:value:marker, the marker USER_SCORE on the asking user's line.
// Like any stand-in of a licence server, it can't validate a CD key, so it refuses every register. The only way to
// get a user is a caller's own AddUser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

public class GameDataServer
{
	/// <summary>A user record as the server keeps it; the login reply's "user" object is written from it.</summary>
	public class User
	{
		public string id, email, password, name;
		public string colour = string.Empty, decal = string.Empty, clothing = string.Empty;
		public string diamondCode, redeemedCode = string.Empty;
		public int forestResource;
		public List<string> research = new List<string>(), encountered = new List<string>(), globalEvents = new List<string>();
		public List<string> achievements = new List<string>(), achievementsClaimed = new List<string>();
		public Dictionary<string, int> consumables = new Dictionary<string, int>(), inventory = new Dictionary<string, int>();
		public Dictionary<string, int> scores = new Dictionary<string, int>();
		public List<string> completed = new List<string>();
		public Dictionary<string, string> persistence = new Dictionary<string, string>();
		/// <summary>The names of users who redeemed this user's diamond code, and the diamonds that earns, until collected.</summary>
		public List<string> refererBonuses = new List<string>();
		public int refererDiamonds;
	}

	/// <summary>The build number the server reports (version); older builds are told to update.</summary>
	public int version;
	public string patchNotes = string.Empty;
	/// <summary>Diamonds a redeemed code gives the redeemer (amount) and the code's owner (amountThem), as the game's
	/// redeem panel states them.</summary>
	public int redeemAmount = 500, redeemAmountThem = 250;

	public int port;

	HttpListener listener;
	Thread thread;
	readonly object gate = new object();
	readonly List<User> users = new List<User>();
	readonly Dictionary<string, User> tokens = new Dictionary<string, User>();
	readonly Dictionary<string, Dictionary<string, long>> boards = new Dictionary<string, Dictionary<string, long>>();
	readonly System.Random random = new System.Random();

	/// <summary>Listens on http://127.0.0.1:port/ (port 0: a free one); returns the port.</summary>
	public int Start(int port)
	{
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		this.port = port;
		listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		thread = new Thread(Serve) { IsBackground = true, Name = "GameDataServer" };
		thread.Start();
		return port;
	}

	public void Stop()
	{
		if (listener == null) return;
		listener.Close();
		thread.Join(2000);
		listener = null;
	}

	/// <summary>Puts a user into the server, as its admin would; the server gives the id and the diamond code.</summary>
	public User AddUser(string email, string password, string name)
	{
		lock (gate)
		{
			User u = new User { id = (users.Count + 1).ToString(), email = email, password = password, name = name };
			do u.diamondCode = NewCode(); while (users.Exists(x => x.diamondCode == u.diamondCode));
			users.Add(u);
			return u;
		}
	}

	string NewCode()
	{
		const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		char[] code = new char[8];
		for (int i = 0; i < code.Length; i++) code[i] = letters[random.Next(letters.Length)];
		return new string(code);
	}

	void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }	// stopped
			try { Answer(context); }
			catch (Exception) { }
		}
	}

	void Answer(HttpListenerContext context)
	{
		string raw = context.Request.RawUrl ?? string.Empty;
		int q = raw.IndexOf('?');
		string path = (q < 0 ? raw : raw.Substring(0, q)).Trim('/');
		Dictionary<string, string> args = new Dictionary<string, string>();
		if (q >= 0) ParseFields(raw.Substring(q + 1), args);
		using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			ParseFields(reader.ReadToEnd(), args);

		int status = 200;
		string reply, type = "application/json";
		lock (gate)
		{
			switch (path)
			{
				case "user/login": reply = Login(args); break;
				case "user/register": reply = Error("The CD key could not be validated."); break;
				case "user/renew_token": reply = RenewToken(args); break;
				case "user/save": reply = Save(args); break;
				case "user/redeem_diamonds": reply = RedeemDiamonds(args); break;
				case "user/collect_referer_bonuses": reply = CollectRefererBonuses(args); break;
				case "user/forgot_password_service":
					reply = users.Exists(u => Same(u.email, Arg(args, "email"))) ? Success(null) : Error("There is no account with that email address.");
					break;
				case "version": reply = Json(new Dictionary<string, object> { { "version", version.ToString() }, { "patchnotes", patchNotes } }); break;
				case "scores/save": reply = SaveScore(args); break;
				case "scores/load": reply = LoadScores(args); type = "text/plain"; break;
				default: status = 404; reply = Error("Not found."); break;
			}
		}
		byte[] body = Encoding.UTF8.GetBytes(reply);
		context.Response.StatusCode = status;
		context.Response.ContentType = type + "; charset=utf-8";
		context.Response.ContentLength64 = body.Length;
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	static void ParseFields(string text, Dictionary<string, string> into)
	{
		foreach (string pair in text.Split('&'))
		{
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			into[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
	}

	static string Arg(Dictionary<string, string> args, string key)
	{
		string v;
		return args.TryGetValue(key, out v) ? v : string.Empty;
	}

	static bool Same(string a, string b)
	{
		return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
	}

	static string Json(Dictionary<string, object> obj)
	{
		return JsonSerializer.Serialize(obj);
	}

	static string Error(string message)
	{
		return Json(new Dictionary<string, object> { { "errorNice", message } });
	}

	static string Success(Dictionary<string, object> fields)
	{
		Dictionary<string, object> obj = new Dictionary<string, object> { { "success", "1" } };
		if (fields != null) foreach (KeyValuePair<string, object> kv in fields) obj[kv.Key] = kv.Value;
		return Json(obj);
	}

	User ByToken(Dictionary<string, string> args)
	{
		User u;
		return tokens.TryGetValue(Arg(args, "token"), out u) ? u : null;
	}

	string Session(User u)
	{
		string token = Guid.NewGuid().ToString("N");
		tokens[token] = u;
		return Success(new Dictionary<string, object> { { "token", token }, { "user", Record(u) } });
	}

	/// <summary>The user as WebSocial.UpdateLoggedinUser reads it: every section present, numbers as strings.</summary>
	Dictionary<string, object> Record(User u)
	{
		return new Dictionary<string, object> {
			{ "id", u.id }, { "name", u.name }, { "colour", u.colour }, { "decal", u.decal }, { "clothing", u.clothing },
			{ "diamondCode", u.diamondCode }, { "redeemedCode", u.redeemedCode }, { "version", version.ToString() },
			{ "forestResource", u.forestResource.ToString() },
			{ "research", u.research }, { "encountered", u.encountered }, { "globalEvents", u.globalEvents },
			{ "inventory", Strings(u.inventory) }, { "achievements", u.achievements }, { "achievementsClaimed", u.achievementsClaimed },
			{ "consumables", Strings(u.consumables) }, { "scores", Strings(u.scores) },
			{ "completed", Completed(u.completed) },
			{ "persistence", u.persistence }, { "refererBonuses", u.refererBonuses }
		};
	}

	static Dictionary<string, string> Completed(List<string> levels)
	{
		Dictionary<string, string> d = new Dictionary<string, string>();
		foreach (string level in levels) d[level] = "1";
		return d;
	}

	static Dictionary<string, string> Strings(Dictionary<string, int> counts)
	{
		Dictionary<string, string> d = new Dictionary<string, string>();
		foreach (KeyValuePair<string, int> kv in counts) d[kv.Key] = kv.Value.ToString();
		return d;
	}

	string Login(Dictionary<string, string> args)
	{
		User u = users.Find(x => Same(x.email, Arg(args, "email")) && x.password == Arg(args, "password"));
		return u == null ? Error("Incorrect email or password.") : Session(u);
	}

	string RenewToken(Dictionary<string, string> args)
	{
		User u = ByToken(args);
		if (u == null) return Error("Your login has expired. Please log in again.");
		tokens.Remove(Arg(args, "token"));
		return Session(u);
	}

	/// <summary>Takes the totals and customisation as sent and adds the logged changes to the record.</summary>
	string Save(Dictionary<string, string> args)
	{
		User u = ByToken(args);
		if (u == null) return Error("Your login has expired. Please log in again.");
		int forest;
		if (int.TryParse(Arg(args, "forestResource"), out forest)) u.forestResource = forest;
		u.colour = Arg(args, "colour");
		u.decal = Arg(args, "decal");
		u.clothing = Arg(args, "clothing");
		foreach (string r in Lines(args, "researchChange")) AddOnce(u.research, r);
		foreach (string r in Lines(args, "encounterChange")) AddOnce(u.encountered, r);
		foreach (string r in Lines(args, "globalEventsChange")) AddOnce(u.globalEvents, r);
		foreach (string r in Lines(args, "achievementChange")) AddOnce(u.achievements, r);
		foreach (string r in Lines(args, "achievementClaimedChange")) AddOnce(u.achievementsClaimed, r);
		foreach (string r in Lines(args, "levelChange")) AddOnce(u.completed, r);
		foreach (string r in Lines(args, "inventoryChange")) Add(u.inventory, r, 1);
		foreach (string r in Lines(args, "consumableChange"))
		{
			// name:change:time:reason
			string[] bits = r.Split(':');
			int change;
			if (bits.Length > 1 && int.TryParse(bits[1], out change)) Add(u.consumables, bits[0], change);
		}
		foreach (string r in Lines(args, "scoreChange"))
		{
			// name:time:score, the best kept
			string[] bits = r.Split(':');
			int score, old;
			if (bits.Length > 2 && int.TryParse(bits[2], out score) && (!u.scores.TryGetValue(bits[0], out old) || score > old))
				u.scores[bits[0]] = score;
		}
		string persistence = Arg(args, "persistenceChange");
		if (persistence.Length > 0)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(persistence))
					if (doc.RootElement.ValueKind == JsonValueKind.Object)
						foreach (JsonProperty p in doc.RootElement.EnumerateObject())
							u.persistence[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
			}
			catch (JsonException)
			{
				return Error("The saved data could not be read.");
			}
		}
		return Success(null);
	}

	static IEnumerable<string> Lines(Dictionary<string, string> args, string key)
	{
		foreach (string line in Arg(args, key).Split('\n'))
			if (line.Length > 0) yield return line;
	}

	static void AddOnce(List<string> list, string item)
	{
		if (!list.Contains(item)) list.Add(item);
	}

	static void Add(Dictionary<string, int> counts, string key, int amount)
	{
		int old;
		counts.TryGetValue(key, out old);
		counts[key] = old + amount;
	}

	/// <summary>A user's diamond code, once per user and not their own, gives both sides diamonds; the owner collects theirs later.</summary>
	string RedeemDiamonds(Dictionary<string, string> args)
	{
		User u = ByToken(args);
		if (u == null) return Error("Your login has expired. Please log in again.");
		if (u.redeemedCode.Length > 0) return Error("You have already redeemed a code.");
		User owner = users.Find(x => Same(x.diamondCode, Arg(args, "code").Trim()));
		if (owner == null || owner == u) return Error("That code is not valid.");
		u.redeemedCode = owner.diamondCode;
		u.forestResource += redeemAmount;
		owner.refererBonuses.Add(u.name);
		owner.refererDiamonds += redeemAmountThem;
		return Success(new Dictionary<string, object> { { "name", owner.name }, { "amount", redeemAmount.ToString() }, { "amountThem", redeemAmountThem.ToString() } });
	}

	string CollectRefererBonuses(Dictionary<string, string> args)
	{
		User u = ByToken(args);
		if (u == null) return Error("Your login has expired. Please log in again.");
		if (u.refererBonuses.Count == 0) return Error("There are no bonuses to collect.");
		int amount = u.refererDiamonds;
		u.forestResource += amount;
		u.refererDiamonds = 0;
		u.refererBonuses.Clear();
		return Success(new Dictionary<string, object> { { "amount", amount.ToString() } });
	}

	string SaveScore(Dictionary<string, string> args)
	{
		long amount;
		string board = Arg(args, "board"), user = Arg(args, "userID");
		if (board.Length == 0 || user.Length == 0 || !long.TryParse(Arg(args, "amount"), out amount)) return Error("The score could not be saved.");
		Dictionary<string, long> scores;
		if (!boards.TryGetValue(board, out scores)) boards[board] = scores = new Dictionary<string, long>();
		long old;
		if (!scores.TryGetValue(user, out old) || amount > old) scores[user] = amount;
		return Success(null);
	}

	/// <summary>The board's best scores, highest first, one line each.</summary>
	string LoadScores(Dictionary<string, string> args)
	{
		string board = Arg(args, "board"), user = Arg(args, "userID");
		Dictionary<string, long> scores;
		if (!boards.TryGetValue(board, out scores)) return string.Empty;
		List<KeyValuePair<string, long>> sorted = new List<KeyValuePair<string, long>>(scores);
		sorted.Sort((a, b) => b.Value.CompareTo(a.Value));
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < sorted.Count; i++)
			sb.Append(i + 1).Append(':').Append(sorted[i].Value).Append(':').Append(board).Append(':').Append(sorted[i].Key).Append(':')
				.Append(sorted[i].Value).Append(':').Append(sorted[i].Key == user ? "USER_SCORE" : string.Empty).Append('\n');
		return sb.ToString();
	}
}
