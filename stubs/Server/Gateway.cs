// Replaces the operator's gateway (the app's ExtApiRequestor.hitExtApi posts here) and the IRIS
// offer engine: the in-memory state (users, transactions, OTPs, offers), one handler per TYPE
// and the IRIS offer handler. Replies keep the field positions the pages read.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;

namespace StubServer;

/// <summary>A user of users.csv; the server changes Balance, Pin, Registered, Token, Imei.</summary>
public sealed class User
{
    public required string Msisdn { get; init; }
    public required string Category { get; init; }
    /// <summary>The parent's msisdn, "" for a top-level distributor.</summary>
    public required string Parent { get; init; }
    public long Balance { get; internal set; }
    public string Pin { get; internal set; } = "";
    public bool Registered { get; internal set; }
    /// <summary>The token of the last login, null before any login or after a PIN change.</summary>
    public string? Token { get; internal set; }
    /// <summary>The IMEI sent at the last login.</summary>
    public string? Imei { get; internal set; }
    /// <summary>The OTP waiting for USRREGREQ, null when none.</summary>
    public string? PendingOtp { get; internal set; }
}

/// <summary>A recorded money move. User is the one who made it; Msisdn2 the subscriber or the other user.</summary>
public sealed class Transaction
{
    public required string Id { get; init; }
    public required string Type { get; init; }
    public required string User { get; init; }
    public required string Msisdn2 { get; init; }
    public long Amount { get; init; }
    /// <summary>IRIS bonus credited to User (RC/VAS with an offer).</summary>
    public long Bonus { get; init; }
    public string? OfferId { get; init; }
    public string? Selector { get; init; }
    public string? Pack { get; init; }
    public string? GifterName { get; init; }
    public string? GifterMsisdn { get; init; }
    public string? VoucherPin { get; init; }
    /// <summary>For RCREV: the id of the reversed transaction.</summary>
    public string? Reverses { get; init; }
    public DateTime Time { get; init; }
    public bool Reversed { get; internal set; }
    public string? ReversedBy { get; internal set; }
}

/// <summary>A VAS pack (Group set) or DTH pack (Group null).</summary>
public sealed record Pack(string Name, string Selector, string? Group, long Price);

/// <summary>An offer /iris made and the gateway honours once.</summary>
public sealed record Offer(string OfferId, string Retailer, string Subscriber, string Service, long Amount, string Selector, string PackName, long Commission);

public sealed class GatewayState
{
    // Status codes: 1080001-1080003 make the app sign out (PropertyConfig.errors).
    const string TokenError = "1080001", DeviceError = "1080002", NotRegistered = "1080003", WrongPin = "1080004",
        BadAmount = "1080010", LowBalance = "1080011", BadNumber = "1080012", NotInHierarchy = "1080013",
        UnknownTxn = "1080014", NotReversible = "1080015", UnknownProduct = "1080016", BadOtp = "1080017",
        BadNewPin = "1080018", BadOffer = "1080019", BadRequest = "1080099";

    public static readonly IReadOnlyList<Pack> VasPacks =
    [
        new("Daily 100MB (10)", "101", "Data", 10),
        new("Weekly 1GB (50)", "102", "Data", 50),
        new("Monthly 5GB (200)", "103", "Data", 200),
        new("100 SMS (15)", "201", "SMS", 15),
        new("500 SMS (60)", "202", "SMS", 60),
        new("60 Minutes (30)", "301", "Voice", 30),
    ];
    public static readonly IReadOnlyList<Pack> DthPacks =
    [
        new("Basic TV (150)", "501", null, 150),
        new("Family TV (250)", "502", null, 250),
        new("Premium TV (400)", "503", null, 400),
    ];
    // PRGWC2S2 lists (name, code) and COMMCALC rates in percent.
    static readonly (string Name, string Code)[] Products = [("Airtime", "AIR"), ("Voucher", "EVD")];
    static readonly (string Name, string Code)[] Services = [("Recharge", "RC"), ("Bill Pay", "PPB"), ("Gift Recharge", "GRC"), ("VAS", "VAS"), ("DTH", "DTH")];
    static readonly (string Name, string Code)[] Gateways = [("App", "APP"), ("USSD", "USSD"), ("SMS", "SMS")];
    static readonly Dictionary<string, decimal> BaseRates = new()
    {
        ["O2C/AIR"] = 3.0m, ["O2C/EVD"] = 2.5m, ["C2C/AIR"] = 2.0m, ["C2C/EVD"] = 1.5m,
    };
    static readonly Dictionary<string, decimal> ServiceRates = new() { ["RC"] = 1.0m, ["PPB"] = 0.5m, ["GRC"] = 1.0m, ["VAS"] = 2.0m, ["DTH"] = 1.5m };
    static readonly Dictionary<string, decimal> GatewayRates = new() { ["APP"] = 0.5m, ["USSD"] = 0.25m, ["SMS"] = 0m };
    static readonly string[] Recharges = ["RC", "GRC", "VAS", "DTH"];
    static readonly string[] NoPinTypes = ["VASSERVICE", "PRGWC2S2", "COMMCALC", "C2SCPN"];
    static readonly string[] KnownTypes = ["USRAUTH", "USRREGREQ", "VASSERVICE", "RC", "PPB", "GRC", "EVD", "VAS", "DTH", "RCREV", "RS",
        "TRF", "WD", "RET", "C2SBAL", "C2SLASTTRF", "C2SLASXTRF", "OTHERBALAN", "PRGWC2S2", "COMMCALC", "C2SCPN"];

    readonly object gate = new();
    readonly Dictionary<string, User> users = new();
    readonly List<Transaction> transactions = new();
    readonly Dictionary<string, Offer> offers = new();
    int txnCounter, offerCounter;
    readonly Action<string> log;

    public GatewayState(string usersCsvPath, Action<string>? log = null)
    {
        this.log = log ?? Console.WriteLine;
        string[]? header = null;
        foreach (var raw in File.ReadAllLines(usersCsvPath))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            var cells = line.Split(',').Select(c => c.Trim()).ToArray();
            if (header == null) { header = cells.Select(c => c.ToLowerInvariant()).ToArray(); continue; }
            string Cell(string name) => Array.IndexOf(header, name) is var i and >= 0 && i < cells.Length ? cells[i] : "";
            var u = new User
            {
                Msisdn = Cell("msisdn"), Category = Cell("category"), Parent = Cell("parent"),
                Balance = long.Parse(Cell("balance"), CultureInfo.InvariantCulture), Pin = Cell("pin"),
                Registered = bool.TryParse(Cell("registered"), out var r) && r,
            };
            users[u.Msisdn] = u;
        }
    }

    public IReadOnlyDictionary<string, User> Users => users;
    public IReadOnlyList<Transaction> Transactions { get { lock (gate) return transactions.ToList(); } }
    public IReadOnlyDictionary<string, Offer> Offers { get { lock (gate) return new Dictionary<string, Offer>(offers); } }

    sealed class Reject(string code, string message) : Exception(message) { public string Code { get; } = code; }

    sealed class Params(Dictionary<string, string> d)
    {
        public string this[string key] => d.TryGetValue(key, out var v) ? v : "";
    }

    /// <summary>KEY=value&amp;... with keys and values trimmed and URL-unescaped; the last of a repeated key wins.</summary>
    public static Dictionary<string, string> ParseForm(string text)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var part in text.Split('&'))
        {
            int i = part.IndexOf('=');
            var key = WebUtility.UrlDecode(i < 0 ? part : part[..i]).Trim();
            if (key.Length > 0) d[key] = i < 0 ? "" : WebUtility.UrlDecode(part[(i + 1)..]).Trim();
        }
        return d;
    }

    static string Clean(string s) =>
        string.Join(' ', s.Replace("&", " and ").Replace('=', ' ').Split([' ', '\r', '\n', '\t'], StringSplitOptions.RemoveEmptyEntries));
    static string Reply(string type, string status, string message) => $"TYPE={type}&STATUS={status}&MESSAGE={Clean(message)}";

    /// <summary>Answers a POST /gateway body; query holds the URL's parameters (SOURCE, BONUS, OFFERID, REFNUM).</summary>
    public string HandleGateway(string body, IReadOnlyDictionary<string, string> query)
    {
        var p = new Params(ParseForm(body));
        var type = p["TYPE"].ToUpperInvariant();
        lock (gate)
        {
            User? user = users.GetValueOrDefault(p["MSISDN"]);
            try
            {
                if (!KnownTypes.Contains(type)) throw new Reject(BadRequest, $"Unknown request type {p["TYPE"]}");
                if (type == "USRAUTH") return Login(p);
                var u = Session(type, p);
                return type switch
                {
                    "USRREGREQ" => Register(u, p),
                    "VASSERVICE" => $"TYPE=VASSERVICE&STATUS=200&PRODUCTS={string.Join("|", (IsTrue(p["ISDTH"]) ? DthPacks : VasPacks).Select(Entry))}\r\n",
                    "RC" or "PPB" or "GRC" or "EVD" or "VAS" or "DTH" => Sale(type, u, p, query),
                    "RCREV" => Reverse(u, p),
                    "RS" => Status(u, p),
                    "TRF" or "WD" or "RET" => Move(type, u, p),
                    "C2SBAL" => Reply(type, "200", $"Your balance is {u.Balance}"),
                    "C2SLASTTRF" => Reply(type, "200", Mine(u).LastOrDefault() is { } t ? $"Last transaction {Describe(t)}" : "No transactions yet"),
                    "C2SLASXTRF" => Reply(type, "200", Mine(u) is { Count: > 0 } mine
                        ? string.Join(", ", mine.TakeLast(5).Reverse().Select(Describe)) : "No transactions yet"),
                    "OTHERBALAN" => OtherBalance(u, p),
                    "PRGWC2S2" => $"TYPE=PRGWC2S2&STATUS=200&LIST=PRODUCTS:{List(Products)}#SERVICES:{List(Services)}#GATEWAYS:{List(Gateways)}",
                    "COMMCALC" => Commission(p),
                    _ => ChangePin(u, p),
                };
            }
            catch (Exception e)
            {
                // Anything unforeseen still answers in the standard layout rather than HTTP 500.
                var r = e as Reject ?? new Reject(BadRequest, "The request could not be processed");
                if (e is not Reject) log($"gateway error: {e}");
                return type switch
                {
                    "USRREGREQ" => $"TYPE=USRREGREQ&STATUS={r.Code}&OTP=N&CATCODE={user?.Category}&MESSAGE={Clean(r.Message)}",
                    "VASSERVICE" => Reply(type, r.Code, r.Message) + "\r\n",
                    _ => Reply(type.Length > 0 ? Clean(type) : "UNKNOWN", r.Code, r.Message),
                };
            }
        }
    }

    static bool IsTrue(string s) => s.Equals("true", StringComparison.OrdinalIgnoreCase);
    static string Entry(Pack k) => k.Group == null ? $"{k.Name}#{k.Selector}" : $"{k.Name}#{k.Selector}#{k.Group}#{k.Price}";
    static string List((string Name, string Code)[] items) => string.Join(",", items.Select(i => $"{i.Name}_{i.Code}"));

    string Login(Params p)
    {
        var u = users.GetValueOrDefault(p["MSISDN"]);
        if (u == null || p["PIN"] != u.Pin) throw new Reject(WrongPin, "Wrong mobile number or PIN");
        if (p["IMEI"].Length == 0) throw new Reject(DeviceError, "The device identifier is missing");
        u.Token = RandomNumberGenerator.GetHexString(16, lowercase: true);
        u.Imei = p["IMEI"];
        if (!u.Registered)
        {
            u.PendingOtp = RandomNumberGenerator.GetInt32(1000, 10000).ToString(CultureInfo.InvariantCulture);
            log($"SMS to {u.Msisdn}: Your one-time password is {u.PendingOtp}");
        }
        return $"TYPE=USRAUTH&STATUS=200&OTP={(u.Registered ? "N" : "Y")}&CATCODE={u.Category}&TOKEN={u.Token}";
    }

    User Session(string type, Params p)
    {
        var u = users.GetValueOrDefault(p["MSISDN"]);
        if (u == null || u.Token == null || p["TOKEN"] != u.Token) throw new Reject(TokenError, "Your session has expired. Please log in again");
        if (p["IMEI"] != u.Imei) throw new Reject(DeviceError, "This device is not the one you logged in with. Please log in again");
        if (type == "USRREGREQ") return u;
        if (!u.Registered) throw new Reject(NotRegistered, "Your registration is not complete. Please log in again");
        if (!NoPinTypes.Contains(type) && p["PIN"] != u.Pin) throw new Reject(WrongPin, "Wrong PIN");
        return u;
    }

    string Register(User u, Params p)
    {
        if (u.Registered) throw new Reject(BadOtp, $"{u.Msisdn} is already registered");
        if (u.PendingOtp == null || p["OTP"] != u.PendingOtp) throw new Reject(BadOtp, "Wrong OTP");
        CheckNewPin(p["PIN"]);
        u.Pin = p["PIN"];
        u.Registered = true;
        u.PendingOtp = null;
        return $"TYPE=USRREGREQ&STATUS=200&OTP=N&CATCODE={u.Category}&MESSAGE=Registration successful. Welcome";
    }

    static void CheckNewPin(string pin)
    {
        if (pin.Length < 4 || pin.Length > 8 || !pin.All(char.IsAsciiDigit)) throw new Reject(BadNewPin, "The PIN must be 4 to 8 digits");
    }

    static long Amount(Params p)
    {
        var s = p["AMOUNT"];
        if (s.Length == 0) throw new Reject(BadAmount, "The amount is missing");
        if (!long.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out var a) || a <= 0)
            throw new Reject(BadAmount, $"Invalid amount {s}. Enter a whole number above 0");
        return a;
    }

    static string Number(Params p, string key)
    {
        var s = p[key];
        if (s.Length < 8 || s.Length > 12 || !s.All(char.IsAsciiDigit)) throw new Reject(BadNumber, s.Length == 0 ? "The number is missing" : $"Invalid number {s}");
        return s;
    }

    Transaction Record(string type, User u, string msisdn2, long amount, long bonus = 0, string? offerId = null, Pack? pack = null,
        string? gifterName = null, string? gifterMsisdn = null, string? voucherPin = null, string? reverses = null)
    {
        var prefix = type switch { "RC" => "R", "PPB" => "P", "GRC" => "G", "EVD" => "E", "VAS" => "V", "DTH" => "D", "RCREV" => "X", "TRF" => "T", "WD" => "W", _ => "S" };
        var t = new Transaction
        {
            Id = $"{prefix}{++txnCounter:D4}", Type = type, User = u.Msisdn, Msisdn2 = msisdn2, Amount = amount, Bonus = bonus,
            OfferId = offerId, Selector = pack?.Selector, Pack = pack?.Name, GifterName = gifterName, GifterMsisdn = gifterMsisdn,
            VoucherPin = voucherPin, Reverses = reverses, Time = DateTime.Now,
        };
        transactions.Add(t);
        return t;
    }

    string Sale(string type, User u, Params p, IReadOnlyDictionary<string, string> query)
    {
        var sub = Number(p, "MSISDN2");
        Pack? pack = null;
        long amount;
        if (type is "VAS" or "DTH")
        {
            pack = (type == "VAS" ? VasPacks : DthPacks).FirstOrDefault(k => k.Selector == p["SELECTOR"])
                ?? throw new Reject(UnknownProduct, $"Unknown {type} pack {p["SELECTOR"]}");
            amount = pack.Price;
        }
        else amount = Amount(p);
        string? gifterName = null, gifterMsisdn = null;
        if (type == "GRC")
        {
            gifterMsisdn = Number(p, "GIFTER_MSISDN");
            gifterName = Clean(p["GIFTER_NAME"]).Replace(",", " ").Trim();
            if (gifterName.Length == 0) throw new Reject(BadRequest, "The gifter name is missing");
        }
        Offer? offer = null;
        var offerId = query.GetValueOrDefault("OFFERID") ?? "";
        if (offerId.Length > 0)
        {
            if (!offers.TryGetValue(offerId, out offer) || offer.Retailer != u.Msisdn || offer.Service != type)
                throw new Reject(BadOffer, $"Unknown offer {offerId}");
            if (offer.Subscriber != sub || offer.Amount != amount || (pack != null && offer.Selector != pack.Selector))
                throw new Reject(BadOffer, $"The request does not match offer {offerId}");
            var bonusText = (query.GetValueOrDefault("BONUS") ?? "").Replace(',', '.');
            if (bonusText.Length > 0 && (!decimal.TryParse(bonusText, NumberStyles.Number, CultureInfo.InvariantCulture, out var b) || b != offer.Commission))
                throw new Reject(BadOffer, $"The bonus does not match offer {offerId}");
        }
        if (u.Balance < amount) throw new Reject(LowBalance, $"Insufficient balance {u.Balance} for {amount}");
        long bonus = offer?.Commission ?? 0;
        u.Balance += bonus - amount;
        if (offer != null) offers.Remove(offer.OfferId);
        var voucher = type == "EVD" ? string.Concat(Enumerable.Range(0, 12).Select(_ => (char)('0' + RandomNumberGenerator.GetInt32(10)))) : null;
        var t = Record(type, u, sub, amount, bonus, offer?.OfferId, pack, gifterName, gifterMsisdn, voucher);
        var what = type switch
        {
            "RC" => $"Recharge of {amount} to {sub} successful",
            "PPB" => $"Bill payment of {amount} for {sub} successful",
            "GRC" => $"Gift recharge of {amount} to {sub} from {gifterName} {gifterMsisdn} successful",
            "EVD" => $"Voucher of {amount} for {sub} issued. Voucher PIN {voucher}",
            _ => $"{type} pack {pack!.Name} for {sub} successful",
        };
        var bonusPart = offer == null ? "" : bonus > 0 ? $". Offer {offer.OfferId} bonus {bonus} credited" : $". Offer {offer.OfferId}";
        return Reply(type, "200", $"{what}{bonusPart}. Txn ID {t.Id}. Balance {u.Balance}");
    }

    Transaction? Find(User u, string id) => transactions.FirstOrDefault(t => t.User == u.Msisdn && t.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    string Reverse(User u, Params p)
    {
        var sub = Number(p, "MSISDN2");
        var id = p["TXNID"];
        var t = Find(u, id) ?? throw new Reject(UnknownTxn, $"Transaction {id} not found");
        if (!Recharges.Contains(t.Type)) throw new Reject(NotReversible, $"Transaction {t.Id} is not a recharge");
        if (t.Msisdn2 != sub) throw new Reject(NotReversible, $"Transaction {t.Id} was not made to {sub}");
        if (t.Reversed) throw new Reject(NotReversible, $"Transaction {t.Id} is already reversed by {t.ReversedBy}");
        long refund = t.Amount - t.Bonus;
        u.Balance += refund;
        var r = Record("RCREV", u, sub, refund, reverses: t.Id);
        t.Reversed = true;
        t.ReversedBy = r.Id;
        return Reply("RCREV", "200", $"Reversal of {t.Id} successful. {refund} credited back. Txn ID {r.Id}. Balance {u.Balance}");
    }

    string Status(User u, Params p)
    {
        var id = p["TXNID"];
        if (id.Length == 0) throw new Reject(UnknownTxn, "The transaction ID is missing");
        var t = Find(u, id) ?? throw new Reject(UnknownTxn, $"Transaction {id} not found");
        return Reply("RS", "200", $"Transaction {Describe(t)}. Status {(t.Reversed ? "reversed" : "successful")}");
    }

    string Move(string type, User u, Params p)
    {
        var other = ChannelUser(p);
        var amount = Amount(p);
        if (type == "RET" ? u.Parent != other.Msisdn : other.Parent != u.Msisdn)
            throw new Reject(NotInHierarchy, type == "RET" ? $"{other.Msisdn} is not your parent" : $"{other.Msisdn} is not in your hierarchy");
        var (from, to) = type == "WD" ? (other, u) : (u, other);
        if (from.Balance < amount) throw new Reject(LowBalance, $"Insufficient balance {from.Balance} of {from.Msisdn} for {amount}");
        from.Balance -= amount;
        to.Balance += amount;
        var t = Record(type, u, other.Msisdn, amount);
        var what = type switch { "TRF" => $"Transfer of {amount} to", "WD" => $"Withdrawal of {amount} from", _ => $"Return of {amount} to" };
        return Reply(type, "200", $"{what} {other.Msisdn} successful. Txn ID {t.Id}. Balance {u.Balance}");
    }

    User ChannelUser(Params p)
    {
        var msisdn = Number(p, "MSISDN2");
        return users.GetValueOrDefault(msisdn) ?? throw new Reject(BadNumber, $"{msisdn} is not a registered channel user");
    }

    List<Transaction> Mine(User u) =>
        transactions.Where(t => t.User == u.Msisdn || (t.Type is "TRF" or "WD" or "RET" && t.Msisdn2 == u.Msisdn)).ToList();

    static string Describe(Transaction t) => (t.Type switch
    {
        "RC" => $"{t.Id} recharge of {t.Amount} to {t.Msisdn2}",
        "PPB" => $"{t.Id} bill payment of {t.Amount} for {t.Msisdn2}",
        "GRC" => $"{t.Id} gift recharge of {t.Amount} to {t.Msisdn2}",
        "EVD" => $"{t.Id} voucher of {t.Amount} for {t.Msisdn2}",
        "VAS" or "DTH" => $"{t.Id} {t.Type} pack {t.Pack} to {t.Msisdn2}",
        "RCREV" => $"{t.Id} reversal of {t.Reverses} crediting {t.Amount}",
        "TRF" => $"{t.Id} transfer of {t.Amount} from {t.User} to {t.Msisdn2}",
        "WD" => $"{t.Id} withdrawal of {t.Amount} from {t.Msisdn2} to {t.User}",
        _ => $"{t.Id} return of {t.Amount} from {t.User} to {t.Msisdn2}",
    }) + $" on {t.Time:yyyy-MM-dd HH:mm}" + (t.Reversed ? $" reversed by {t.ReversedBy}" : "");

    string OtherBalance(User u, Params p)
    {
        var other = ChannelUser(p);
        var up = other;
        while (up != null && up != u) up = users.GetValueOrDefault(up.Parent);
        if (up == null) throw new Reject(NotInHierarchy, $"{other.Msisdn} is not in your hierarchy");
        return Reply("OTHERBALAN", "200", $"Balance of {other.Msisdn} is {other.Balance}");
    }

    static string Commission(Params p)
    {
        var amount = Amount(p);
        string module = p["MODULE"].ToUpperInvariant(), product = p["PRODUCT"], service = p["SERVICE"], gateway = p["GATEWAY"];
        decimal rate;
        string what;
        if (product.Length > 0 && product != "N")
        {
            if (!BaseRates.TryGetValue($"{module}/{product}", out rate)) throw new Reject(UnknownProduct, $"No base commission for {module} {product}");
            what = $"{module} {Products.First(x => x.Code == product).Name}";
        }
        else
        {
            if (!ServiceRates.TryGetValue(service, out var sr) || !GatewayRates.TryGetValue(gateway, out var gr))
                throw new Reject(UnknownProduct, $"No additional commission for {service} {gateway}");
            rate = sr + gr;
            what = $"{Services.First(x => x.Code == service).Name} through {Gateways.First(x => x.Code == gateway).Name}";
        }
        var c = Math.Round(amount * rate / 100m, 2, MidpointRounding.AwayFromZero);
        return Reply("COMMCALC", "200", $"Commission on {amount} for {what} at {rate.ToString("0.##", CultureInfo.InvariantCulture)} percent is {c.ToString("0.00", CultureInfo.InvariantCulture)}");
    }

    string ChangePin(User u, Params p)
    {
        if (p["OLDPIN"] != u.Pin) throw new Reject(WrongPin, "The old PIN is wrong");
        CheckNewPin(p["NEWPIN"]);
        if (p["NEWPIN"] != p["CONFIRMPIN"]) throw new Reject(BadNewPin, "The new PIN and its confirmation differ");
        if (p["NEWPIN"] == u.Pin) throw new Reject(BadNewPin, "The new PIN must differ from the old PIN");
        u.Pin = p["NEWPIN"];
        u.Token = null;
        return Reply("C2SCPN", "200", "PIN changed. Please log in again with the new PIN");
    }

    /// <summary>Answers a POST /iris JSON request (RechargePage/VASRechargePage) with the IRIS reply JSON.</summary>
    public string HandleIris(string json)
    {
        Dictionary<string, string> f = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var doc = JsonDocument.Parse(json);
            foreach (var prop in doc.RootElement.EnumerateObject())
                f[prop.Name] = prop.Value.ValueKind == JsonValueKind.String ? prop.Value.GetString()!.Trim() : prop.Value.GetRawText();
        }
        catch (Exception) { return IrisReply(100, "Malformed request", "", []); }
        string Get(string k) => f.GetValueOrDefault(k) ?? "";
        var retailerNumber = Get("RetailerNumber");
        lock (gate)
        {
            // RetailerNumber is the app's IrisNetworkPrefix followed by the user's msisdn.
            var u = users.Values.Where(x => retailerNumber.EndsWith(x.Msisdn, StringComparison.Ordinal))
                .OrderByDescending(x => x.Msisdn.Length).FirstOrDefault();
            if (u == null) return IrisReply(101, "Unknown retailer", retailerNumber, []);
            if (!u.Registered) return IrisReply(101, "Retailer not registered", retailerNumber, []);
            if (Get("pin") != u.Pin) return IrisReply(102, "Wrong PIN", retailerNumber, []);
            var prefix = retailerNumber[..^u.Msisdn.Length];
            var sub = Get("SubscriberNumber");
            if (prefix.Length > 0 && sub.StartsWith(prefix, StringComparison.Ordinal)) sub = sub[prefix.Length..];
            if (!long.TryParse(Get("Amount"), NumberStyles.None, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
                return IrisReply(103, "Invalid amount", retailerNumber, []);
            var list = new List<Offer>();
            Offer Make(long amt, long commission, Pack? k) =>
                new($"OF{++offerCounter:D4}", u.Msisdn, sub, k == null ? "RC" : "VAS", amt, k?.Selector ?? "1", k?.Name ?? "", commission);
            switch (Get("Service").ToUpperInvariant())
            {
                case "RC":
                    // The amount as entered (no bonus, so the balance drops by exactly it) and an
                    // upsell to twice the amount with a 4% bonus.
                    list.Add(Make(amount, 0, null));
                    list.Add(Make(amount * 2, Math.Max(1, amount * 2 * 4 / 100), null));
                    break;
                case "VAS":
                    var pack = VasPacks.FirstOrDefault(k => k.Selector == Get("SelectorID"));
                    if (pack == null) return IrisReply(104, "Unknown pack", retailerNumber, []);
                    var upsell = VasPacks.Where(k => k.Group == pack.Group && k.Price > pack.Price).OrderBy(k => k.Price).FirstOrDefault()
                        ?? VasPacks.First(k => k != pack);
                    list.Add(Make(pack.Price, 0, pack));
                    list.Add(Make(upsell.Price, Math.Max(1, upsell.Price * 5 / 100), upsell));
                    break;
                default:
                    return IrisReply(105, "Unknown service", retailerNumber, []);
            }
            foreach (var o in list) offers[o.OfferId] = o;
            return IrisReply(0, "Success", retailerNumber, list);
        }
    }

    static string IrisReply(int code, string message, string retailer, List<Offer> list) => JsonSerializer.Serialize(new
    {
        RefNum = "1",
        TransactionID = Guid.NewGuid().ToString("N")[..12],
        StatusCode = code,
        StatusMessage = message,
        RetailerNumber = retailer,
        Offers = list.Select((o, i) => new
        {
            OfferName = o.Service == "RC" ? $"Recharge {o.Amount}" : o.PackName,
            Priority = (i + 1).ToString(CultureInfo.InvariantCulture),
            OfferID = o.OfferId,
            CampaignName = i == 0 ? "Standard" : "Upsell",
            Amount = o.Amount.ToString(CultureInfo.InvariantCulture),
            Commission = o.Commission,
            RetailerMessage = o.Service == "RC" ? $"Recharge {o.Amount} to {o.Subscriber}" : $"Pack {o.PackName} to {o.Subscriber}",
            SubscriberMessage = o.Service == "RC" ? $"You received {o.Amount} airtime" : $"You received {o.PackName}",
            SelectorID = o.Selector,
            o.Service,
            PackageName = o.PackName,
        }),
    });
}
