using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 16)]

namespace SilkroadDiscordManager.Tests;

// Both stand-ins and the program, each started as its own process from its build, once for all tests;
// the program reads a settings.ini written for the run, as a user's would be.
public static class Env
{
    public const int SqlPort = 14330, DiscordPort = 5081;
    public const string ServerName = "TestSRO", Owner = "300000000000000001", Streamer = "300000000000000002", Moderator = "300000000000000003", Player = "300000000000000004", Hermit = "300000000000000005", TicketChannel = "400000000000000007";
    static readonly Lazy<Task> started = new(Start);
    static readonly List<Process> processes = new();
    static readonly HttpClient http = new() { BaseAddress = new Uri($"http://127.0.0.1:{DiscordPort}/control/") };
    public static Output Program = null!;

    public static Task Ready() => started.Value;

    public static string Root
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent!;
            return dir.FullName;
        }
    }

    public static string Built(string project, string dll) =>
        Path.Combine(Root, project, "bin", AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug", "net10.0", dll);

    static async Task Start()
    {
        // Kills each process together with its children when the test host exits. A process that
        // has already exited throws, and that is ignored.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { foreach (var p in processes) try { p.Kill(true); } catch { } };
        Launch(Built("stubs/sqlserver", "SqlServerStandIn.dll"), $"{Directory.CreateTempSubdirectory("sqlstandin").FullName} {SqlPort}", Root);
        Launch(Built("stubs/discord", "DiscordStandIn.dll"), $"{DiscordPort}", Root);
        await WaitFor(async () => { try { await State(); await Sql("SELECT 1"); return true; } catch { return false; } });

        // The game server's side: three accounts, two of three characters online, one character with a guild and a job.
        await Sql("INSERT INTO SRO_VT_ACCOUNT.dbo.TB_User (StrUserID, password) VALUES ('acc1', 'x'), ('acc2', 'x'), ('acc3', 'x')");
        await Sql("INSERT INTO SRO_VT_LOG.dbo._OnlineOffline (CharName, Status) VALUES ('Hero', 'Online'), ('Mage', 'Online'), ('Idle', 'Offline')");
        await Sql("INSERT INTO SRO_VT_SHARD.dbo._Guild (Name) VALUES ('Legends')");
        await Sql("INSERT INTO SRO_VT_SHARD.dbo._Char (RefObjID, CharName16, CurLevel, Strength, Intellect, RemainGold, RemainSkillPoint, GuildID) VALUES (1907, 'Hero', 110, 300, 45, 123456789, 5000, 1)");
        await Sql("INSERT INTO SRO_VT_SHARD.dbo._CharTrijob (CharID, JobType) VALUES (1, 2)");

        // The scheduled giveaway starts on the first whole minute at least 45 seconds away.
        var start = DateTime.Now.AddSeconds(45);
        // Rounds up to the next whole minute. For example, 10:00:20 plus 45 s is 10:01:05, which
        // becomes 10:02:00. At exactly :00 a full minute is still added, so the wait is 45 to 105
        // seconds.
        start = start.AddSeconds(60 - start.Second).AddMilliseconds(-start.Millisecond);
        Program = StartProgram($"127.0.0.1,{SqlPort}", $"http://127.0.0.1:{DiscordPort}/api/v10/", start.ToString("h:mm tt", CultureInfo.InvariantCulture));
        // The program counts as up once its presence reads as playing the server name, which is
        // the form State gives an activity of type 0.
        await WaitFor(async () => (string?)(await State())["status"] == "Playing " + ServerName);
    }

    public static Output StartProgram(string sqlHost, string apiUrl, string giveawayStart)
    {
        var dir = Directory.CreateTempSubdirectory("sdm").FullName;
        File.WriteAllText(Path.Combine(dir, "settings.ini"), $@"[MSSQL INFORMATION]
MSSQL_NAME={sqlHost}
MSSQL_USER=sa
MSSQL_PW=test
MSSQL_SHARD_DB=SRO_VT_SHARD
MSSQL_LOG_DB=SRO_VT_LOG
[DISCORD INFORMATION]
DISCORD_TOKEN=MTAwMDAwMDAwMDAwMDAwMDAx.GTests.token-of-the-discord-stand-in-for-the-test-run
DISCORD_API_URL={apiUrl}
[SERVER INFORMATION]
SERVER_NAME={ServerName}
GAME_LOGO_DIRECTLINK=https://www.example.com/logo.png
IMAGE_LINKS=https://www.example.com/banner.png
[DISCORD SETTINGS]
SEND_WELCOME_MESSAGE_PRIVATE=true
SEND_WELCOME_MESSAGE_CHANNEL=true
WELCOME_MESSAGE_CHANNEL_NAME=welcome
DELETE_MESSAGE_BADWORDS=false
DELETE_MESSAGE_LINKS=true
COMMANDS_COMMAND=!commands
CHARINFOR_COMMAND=!charinfo
LINKS_COMMAND=!links
FACEBOOK_LINK=https://www.facebook.com/testsro
DISCORD_LINK=https://discord.gg/testsro
WEBSITE_LINK=https://www.example.com
ELITEPVPERS_LINK=https://www.elitepvpers.com/testsro
MEGA_DOWNLOAD_LINK=https://mega.nz/testsro
GOOGLEDRIVE_DOWNLOAD_LINK=https://drive.google.com/testsro
FILESFM_DOWNLOAD_LINK=https://files.fm/f?id=testsro
AVATAR_COMMAND=!avatar
FORWARDING_USERNAME=Owner
[SUGGESTION REACTION]
ALLOW_BOT_REACTION_SUGGESTION=true
SUGGESTION_CHANNEL_NAME=suggestions
[TICKET SYSTEM]
ALLOW_TICKET_SYSTEM=true
TICKET_SYSTEM_CHANNEL_NAME=create-dm-ticket
[GIVEAWAY SYSTEM]
ALLOW_CUSTOM_GIVEAWAY=true
ALLOW_SCHEDULED_GIVEAWAY=true
SCHEDULED_GIVEAWAY_NUMBER_WINNERS=1
SCHEDULED_GIVEAWAY_REWARD_TYPE=Gold
SCHEDULED_GIVEAWAY_REWARD_AMOUNT=777
SCHEDULED_GIVEAWAY_STARTTIME={giveawayStart}
SCHEDULED_GIVEAWAY_RUNTIME=1m
ALLOW_FORWARDING_WINNERS=true
[LIVE STREAMERS]
ALLOW_LIVE_STREAMERS=true
LIVE_STREAMERS_CHANNEL=streamer
LIVE_STREAMER_ROLE=Streamers
[ONLINE SETTINGS]
SHOW_ONLINE_PLAYERS=true
SHOW_TOTAL_ACCOUNTS_CREATED=true
");
        return Launch(Built("src", "SilkroadDiscordManager.dll"), "", dir);
    }

    public static Output Launch(string dll, string args, string dir)
    {
        var p = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}")
            { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, UseShellExecute = false } };
        var output = new Output(p);
        // At the end of the stream Data is null, which adds an empty line.
        p.OutputDataReceived += (_, e) => output.Add(e.Data);
        p.ErrorDataReceived += (_, e) => output.Add(e.Data);
        p.Start();
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        lock (processes) processes.Add(p);
        return output;
    }

    public class Output(Process process)
    {
        readonly StringBuilder text = new();
        public Process Process => process;
        public void Add(string? line) { lock (text) text.AppendLine(line); }
        public bool Has(string s) { lock (text) return text.ToString().Contains(s); }
    }

    public static async Task WaitFor(Func<Task<bool>> done, int seconds = 300)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!await done())
        {
            // The deadline is checked only after done returns false, so a condition met just after
            // the deadline still passes.
            Assert.True(DateTime.UtcNow < deadline, "timed out waiting");
            await Task.Delay(250);
        }
    }

    public static async Task<JsonObject> State() => (await http.GetFromJsonAsync<JsonObject>("state"))!;

    public static IEnumerable<JsonNode> Channels(JsonObject state, string name) =>
        state["channels"]!.AsArray().Where(c => (string?)c!["name"] == name).Select(c => c!);

    public static IEnumerable<JsonNode> Messages(JsonObject state, string channel) =>
        Channels(state, channel).SelectMany(c => c["messages"]!.AsArray().Select(m => m!));

    public static async Task<string> Post(string channel, string author, string content)
    {
        var r = await http.PostAsJsonAsync("messages", new { channel, author, content });
        return (string)(await r.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<JsonObject>())!["id"]!;
    }

    public static async Task React(string channelId, string messageId, string user, string emoji) =>
        (await http.PostAsJsonAsync("reactions", new { channel_id = channelId, message_id = messageId, user, emoji })).EnsureSuccessStatusCode();

    public static async Task<string> Join(string username) =>
        (string)(await (await http.PostAsJsonAsync("members", new { username })).Content.ReadFromJsonAsync<JsonObject>())!["id"]!;

    // Posts an unknown CHARINFOR_COMMAND as a member and waits for the answer naming that member: the bot handles
    // messages and reactions in order, so all sent before it are handled.
    public static async Task Handled(string author, string authorId)
    {
        var id = ulong.Parse(await Post("general", author, "!charinfo Nobody"));
        await WaitFor(async () => Messages(await State(), "general").Any(m => ulong.Parse((string)m["id"]!) > id && (string?)m["content"] == $"No character was found with that name <@{authorId}>"));
    }

    public static async Task<object?> Sql(string query)
    {
        // With pooling off, each call opens and closes its own connection.
        using var con = new SqlConnection($"Data Source=127.0.0.1,{SqlPort};Initial Catalog=SRO_VT_LOG;User ID=sa;Password=test;Pooling=false");
        await con.OpenAsync();
        using var cmd = new SqlCommand(query, con);
        return await cmd.ExecuteScalarAsync();
    }
}
