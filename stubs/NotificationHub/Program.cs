// Stand-in for the SignalR notification hub that SmartService connects to, and for the owners' app on its other side;
// neither can be had here.
//   NotificationHub [--urls http://127.0.0.1:5000]         serves the hub at /notificationhub
//   NotificationHub ask <client id> <request> [--hub <url>]  sends a request as the app does and prints the answer
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;

if (args.Length > 0 && args[0] == "ask") return await App.Ask(args[1..]);

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5000");
builder.Services.AddSignalR();
builder.Services.AddSingleton<IUserIdProvider, QueryStringUser>();
var app = builder.Build();
app.MapHub<NotificationHub>("/notificationhub");
app.Run();
return 0;

// A connection's user is the username in its query string.
class QueryStringUser : IUserIdProvider
{
    public string GetUserId(HubConnectionContext connection) => connection.GetHttpContext()?.Request.Query["username"];
}

class NotificationHub : Hub
{
    public Task Sendparticular(string from, string to, string message) => Clients.User(to).SendAsync("RecMsg", from, message);
}

// The owners' app: sends one request to the property's client id and prints the response that comes back.
static class App
{
    public static async Task<int> Ask(string[] args)
    {
        string hub = "http://127.0.0.1:5000/notificationhub";
        var words = new List<string>();
        for (int i = 0; i < args.Length; i++)
            if (args[i] == "--hub") hub = args[++i]; else words.Add(args[i]);
        if (words.Count != 2) { Console.Error.WriteLine("usage: ask <client id> <request> [--hub <url>]"); return 2; }
        string clientid = words[0], request = words[1], me = "app-" + Guid.NewGuid().ToString("N")[..8];
        await using var connection = new HubConnectionBuilder().WithUrl(hub + "?username=" + me).Build();
        var answer = new TaskCompletionSource<string>();
        connection.On<string, string>("RecMsg", (from, message) => { if (from == clientid) answer.TrySetResult(message); });
        await connection.StartAsync();
        await connection.InvokeAsync("Sendparticular", me, clientid, request);
        if (await Task.WhenAny(answer.Task, Task.Delay(TimeSpan.FromSeconds(30))) != answer.Task)
        {
            Console.Error.WriteLine($"no answer from {clientid} within 30 s");
            return 1;
        }
        Console.WriteLine(answer.Task.Result);
        return 0;
    }
}
