using System.Diagnostics;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace BelvaTia.Tests;

// Starts the whole program as the README's start command does (run.sh), from a folder of its own, on a fresh
// database made from schema.sql and tests/data.sql (dropped once the cluster runs, then made again), with its own
// ports; stops it by the process ids run.sh keeps.
public sealed class Service : IDisposable
{
    public const string ClientId = "12-3";
    public const string HubUrl = "http://127.0.0.1:5100/notificationhub";
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    public readonly string Run = Path.Combine(Path.GetTempPath(), "belvatia-tests");

    public Service()
    {
        // There may be nothing to stop, hence check: false.
        Shell("./run.sh stop", check: false);
        Directory.CreateDirectory(Path.Combine(Run, "Doc"));
        File.WriteAllText(Path.Combine(Run, "startup.sys"),
            $"BelvaTia SmartService\nbelvatia_test\n127.0.0.1,14330\nbelvatia\nbelvatia\n{HubUrl}\n");
        // The first db brings the cluster up so the drop can run; the second makes the database
        // afresh from schema.sql.
        Shell("./run.sh db");
        Shell("dropdb -h 127.0.0.1 -U belvatia --if-exists belvatia_test");
        Shell("./run.sh db");
        // ON_ERROR_STOP makes psql exit non-zero on the first failing statement, so Shell throws.
        Shell("psql -h 127.0.0.1 -U belvatia -d belvatia_test -q -v ON_ERROR_STOP=1 -f tests/data.sql");
        Shell("./run.sh start");
    }

    public void Dispose() => Shell("./run.sh stop");

    public void Shell(string command, bool check = true)
    {
        // The braces let one redirect catch every command in the string. PGPASSWORD keeps psql and
        // dropdb from prompting.
        var start = new ProcessStartInfo("bash", ["-c", $"{{ {command}; }} >> \"$BELVATIA_RUN/Doc/fixture.log\" 2>&1 < /dev/null"])
            { WorkingDirectory = Root, Environment = { ["BELVATIA_RUN"] = Run, ["PGPASSWORD"] = "belvatia" } };
        using var p = Process.Start(start);
        p.WaitForExit();
        if (check && p.ExitCode != 0) throw new InvalidOperationException($"{command} failed: see {Run}/Doc/fixture.log");
    }

    /// <summary>
    /// The log file is named by today's date, in the given folder or in Run.
    /// </summary>
    public string Log(string dir = null) => File.ReadAllText(Path.Combine(dir ?? Run, "Doc", $"BelvaTia{DateTime.Now:ddMMyyyy}.txt"));

    // Starts one more copy of the built service from a folder of its own with the given startup.sys, under
    // mono-service as run.sh starts it, and returns that folder.
    public string StartCopy(string name, string startup)
    {
        string dir = Path.Combine(Run, name);
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(Path.Combine(dir, "Doc"));
        File.WriteAllText(Path.Combine(dir, "startup.sys"), startup);
        Shell($"cd src/bin/Debug/net48 && cp *.dll *.exe *.config {dir}/ && rm -f {dir}/service.lock && " +
              $"LANG=en_GB.UTF-8 mono-service -l:{dir}/service.lock -d:{dir} {dir}/BelvaTiaWinService.exe");
        return dir;
    }

    // Sends one request as the owners' app does and returns the report in the answer, or null when none comes;
    // settle seconds after the answer, it must still be the only one.
    public static async Task<JsonElement?> Ask(string request, int seconds, int settle = 0)
    {
        string me = "test-" + Guid.NewGuid().ToString("N")[..8];
        await using var connection = new HubConnectionBuilder().WithUrl(HubUrl + "?username=" + me).Build();
        // Continuations must not run inline on the SignalR receive callback.
        var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        int answers = 0;
        // Every answer from the client id is counted, including any after the first, which
        // TrySetResult ignores.
        connection.On<string, string>("RecMsg", (from, message) => { if (from == ClientId) { answers++; answer.TrySetResult(message); } });
        await connection.StartAsync();
        await connection.InvokeAsync("Sendparticular", me, ClientId, request);
        if (await Task.WhenAny(answer.Task, Task.Delay(seconds * 1000)) != answer.Task) return null;
        await Task.Delay(settle * 1000);
        Assert.Equal(1, answers);
        var response = JsonDocument.Parse(answer.Task.Result).RootElement;
        // The answer's type must be the request's two-letter code.
        Assert.Equal(request[..2], response.GetProperty("type").GetString());
        // data holds the report as a JSON string, parsed a second time.
        return JsonDocument.Parse(response.GetProperty("data").GetString()).RootElement;
    }

    // A request sent before the service has connected gets no answer, so this waits and asks again.
    public static async Task<JsonElement> Answer(string request, int settle = 0)
    {
        for (int attempt = 0; attempt < 12; attempt++)
        {
            // Null and an unreachable hub are retried. An assertion failing inside Ask is not.
            try { if (await Ask(request, 10, settle) is JsonElement report) return report; }
            catch (HttpRequestException) { await Task.Delay(2000); }
        }
        throw new TimeoutException("no answer to " + request);
    }

    /// <summary>
    /// It walks up to the folder holding run.sh; if there is none, reaching the root ends in an
    /// exception.
    /// </summary>
    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "run.sh")) ? dir : FindRoot(Path.GetDirectoryName(dir));
}
