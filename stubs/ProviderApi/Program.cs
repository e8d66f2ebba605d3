// Stand-in for the provider's account API, for tests and tries on this machine; it follows the contract
// that ServerConnector follows. Accounts live in memory: a new one is not premium, its plan ends 30 days
// after it registered, and it may use two devices with none in use. The server lists, plans and discount
// come from provider-data.json beside it. Usage: ProviderApi ADDRESS PORT (a loopback address).
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "provider-data.json")));
var accounts = new Dictionary<string, (string Password, DateTime Registered)>();

var listener = new HttpListener();
listener.Prefixes.Add($"http://{args[0]}:{args[1]}/");
listener.Start();
Console.WriteLine($"Provider API stand-in listening on http://{args[0]}:{args[1]}/");
while (true)
{
    HttpListenerContext context = listener.GetContext();
    NameValueCollection form;
    using (var reader = new StreamReader(context.Request.InputStream))
    {
        form = HttpUtility.ParseQueryString(reader.ReadToEnd());
    }
    JsonObject answer = context.Request.Url.Segments.Last() switch
    {
        "login" => Login(form["username"] ?? "", form["password"]),
        "register" => Register(form["username"] ?? "", form["password"], form["confirm_password"]),
        "forgotpassword" => new JsonObject { ["status"] = accounts.ContainsKey(form["email"] ?? "") ? "success" : "failed" },
        _ => null,
    };
    if (answer == null)
    {
        context.Response.StatusCode = 404;
    }
    else
    {
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer.ToJsonString()));
    }
    context.Response.Close();
}

JsonObject Register(string username, string password, string confirmPassword)
{
    if (accounts.ContainsKey(username))
    {
        return new JsonObject { ["status"] = "failed", ["recordFound"] = true };
    }
    if (username == "" || string.IsNullOrEmpty(password) || password != confirmPassword)
    {
        return new JsonObject { ["status"] = "failed", ["recordFound"] = false };
    }
    accounts[username] = (password, DateTime.Now);
    return new JsonObject { ["status"] = "success" };
}

JsonObject Login(string username, string password)
{
    if (!accounts.TryGetValue(username, out var account) || account.Password != password)
    {
        return new JsonObject { ["status"] = "failed" };
    }
    DateTime expireDate = account.Registered.AddDays(30);
    string registered = Date(account.Registered);
    return new JsonObject
    {
        ["status"] = "success",
        ["sessionId"] = Guid.NewGuid().ToString("N"),
        ["config"] = new JsonObject { ["secret"] = Guid.NewGuid().ToString("N"), ["servers"] = new JsonArray() },
        ["account"] = new JsonObject
        {
            ["name"] = "", ["username"] = username, ["birthday"] = "", ["country_iso"] = "", ["group_id"] = "1",
            ["active"] = "1", ["created_at"] = registered, ["updated_at"] = registered,
            ["last_login"] = Date(DateTime.Now), ["is_premium"] = "0",
        },
        ["planInUse"] = new JsonObject { ["expire_date"] = Date(expireDate) },
        ["plans"] = data["plans"].DeepClone(),
        ["discount"] = data["discount"].DeepClone(),
        ["servers"] = data["servers"].DeepClone(),
        ["premiumServers"] = data["premiumServers"].DeepClone(),
        ["expire"] = expireDate < DateTime.Now ? 1 : 0,
        ["maxSimultaneousUse"] = 2,
        ["simultaneousUse"] = 0,
    };
}

string Date(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
