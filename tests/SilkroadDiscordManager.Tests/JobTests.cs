using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Xunit;
using static SilkroadDiscordManager.Tests.Env;

namespace SilkroadDiscordManager.Tests;

static class Embed
{
    /// <summary>
    /// Throws when a message has no "embeds" key; an empty array gives null, and the other readers
    /// then give null.
    /// </summary>
    public static JsonNode? First(JsonNode m) => m["embeds"]!.AsArray().FirstOrDefault();
    public static string? Author(JsonNode m) => (string?)First(m)?["author"]?["name"];
    public static string? Description(JsonNode m) => (string?)First(m)?["description"];
    public static string? Image(JsonNode m) => (string?)First(m)?["image"]?["url"];
    /// <summary>
    /// Fields come as "name=value" joined by "|", or "" when there are none; the winner split below
    /// relies on no value holding "|".
    /// </summary>
    public static string Fields(JsonNode m) => string.Join("|", First(m)?["fields"]?.AsArray().Select(f => $"{f!["name"]}={f["value"]}") ?? []);
    public static bool By(JsonNode m, string bot = "ManagerBot") => (string?)m["author"] == bot;
    /// <summary>
    /// First match only, so two giveaways with the same prize text resolve to the earlier one.
    /// </summary>
    public static async Task<JsonNode?> Giveaway(string prize) => Messages(await State(), "giveaways").FirstOrDefault(m => Author(m) == prize);
}

public class StartTests
{
    [Fact]
    public async Task StartReadsSettingsConnectsCreatesTablesAndPlays()
    {
        await Ready();
        Assert.True(Program.Has("SILKROAD  DISCORD  MANAGER"));
        Assert.True(Program.Has("Successfully connected to the sql server...!"));
        foreach (var table in new[] { "_DiscordAPI", "_DiscordAutoReply", "_DiscordPoll", "_DiscordGiveaway", "_DiscordTicket" })
        {
            Assert.True(Program.Has($"Successfully created {table} table :)"), table);
            Assert.Equal(1, Convert.ToInt32(await Sql($"IF OBJECT_ID (N'SRO_VT_LOG.dbo.{table}', N'U') IS NOT NULL SELECT 1 AS res ELSE SELECT 0 AS res;")));
        }
        Assert.Equal("Playing " + ServerName, (string?)(await State())["status"]);
    }

    [Fact]
    public async Task WithoutSqlServerSaysSoAndGoesOnToDiscord()
    {
        // Port 0 lets the OS choose a free port, read back from LocalEndpoint.
        var discord = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        discord.Start();
        // "host,port" SQL syntax; loopback port 1 makes the database connection fail, while
        // Discord calls go to the listener above.
        var program = StartProgram("127.0.0.1,1", $"http://127.0.0.1:{((System.Net.IPEndPoint)discord.LocalEndpoint).Port}/api/v10/", "8:00 PM");
        try
        {
            // The wait is long because the program tries the database and gives up before it calls
            // Discord.
            using var client = await discord.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromMinutes(3));
            var request = new byte[4096];
            // Only one read; the request line is expected in the first segment.
            var line = System.Text.Encoding.ASCII.GetString(request, 0, await client.GetStream().ReadAsync(request));
            Assert.StartsWith("GET /api/v10/gateway/bot", line);
            Assert.True(program.Has("(NOTIFY): Trying to connect to the database."));
            Assert.True(program.Has("(ERROR): Cannot connect to sql server...!!"));
            Assert.True(program.Has("(ERROR): Communication with the DBMS has failed..."));
            Assert.False(program.Process.HasExited);
        }
        finally { program.Process.Kill(true); discord.Stop(); }
    }
}

public class MemberTests
{
    [Fact]
    public async Task NewMemberGetsWelcomeDmAndChannelGreeting()
    {
        await Ready();
        var id = await Join("Newcomer");
        await WaitFor(async () => Messages(await State(), "welcome").Any(m => (string?)m["content"] == $"Welcome <@{id}> to the server!") && (await State())["dms"]!["Newcomer"]?.AsArray().Count > 0);
        // Single: the newcomer gets exactly one DM.
        var dm = (await State())["dms"]!["Newcomer"]!.AsArray().Single()!;
        Assert.StartsWith($"Welcome to {ServerName}", (string?)dm["content"]);
        Assert.Equal($"Official {ServerName} Links!", Embed.Author(dm));
    }

    [Fact]
    public async Task SuggestionGetsBothVotes()
    {
        await Ready();
        var id = await Post("suggestions", "Player", "Add a fortress war on Sundays");
        await WaitFor(async () =>
        {
            var m = Messages(await State(), "suggestions").Single(m => (string?)m["id"] == id);
            // The bot must be the first to react with each vote.
            return m["reactions"]!["✅"]?[0]?.ToString() == "ManagerBot" && m["reactions"]!["❌"]?[0]?.ToString() == "ManagerBot";
        });
    }

    [Fact]
    public async Task AvatarAnswersBothMentionForms()
    {
        await Ready();
        // Both mention forms, <@id> and the nickname form <@!id>, must resolve to the user.
        await Post("general", "Player", $"!avatar <@{Streamer}>");
        await Post("general", "Player", $"!avatar <@!{Moderator}>");
        foreach (var (user, hash) in new[] { (Streamer, "1234567890abcdef1234567890abcdef"), (Moderator, "fedcba0987654321fedcba0987654321") })
            await WaitFor(async () => Messages(await State(), "general").Any(m => Embed.By(m) && Embed.Image(m) == $"https://cdn.discordapp.com/avatars/{user}/{hash}.png?size=128"));
    }

    [Fact]
    public async Task LinksEmbed()
    {
        await Ready();
        var id = await Post("general", "Player", "!links");
        // Snowflake IDs grow over time, so an ID above the command's picks a reply posted after it
        // rather than one left by an earlier test in the shared channel.
        await WaitFor(async () => Messages(await State(), "general").Any(m => ulong.Parse((string)m["id"]!) > ulong.Parse(id) && Embed.Author(m) == $"Official {ServerName} Links!"));
        var links = Messages(await State(), "general").Last(m => Embed.Author(m) == $"Official {ServerName} Links!");
        Assert.Equal("Discord=[click here](https://discord.gg/testsro)|Elitepvpers=[click here](https://www.elitepvpers.com/testsro)|Facebook=[click here](https://www.facebook.com/testsro)|"
            + "Website=[click here](https://www.example.com)|Downloads=Mega: [clickhere](https://mega.nz/testsro)\nDrive: [clickhere](https://drive.google.com/testsro)\nFiles: [clickhere](https://files.fm/f?id=testsro)", Embed.Fields(links));
    }

    [Fact]
    public async Task LiveAnnouncedOnlyForStreamers()
    {
        await Ready();
        await Post("general", "Player", "!live twitch.tv/notastreamer");
        await Post("general", "Streamer", "!live twitch.tv/streamer");
        await WaitFor(async () => Messages(await State(), "streamer").Any(m => (string?)m["content"] == $"@everyone <@{Streamer}> Just Went Live! twitch.tv/streamer"));
        await Handled("Moderator", Moderator);
        Assert.DoesNotContain(Messages(await State(), "streamer"), m => ((string)m["content"]!).Contains("notastreamer"));
    }

    [Fact]
    public async Task LinksDeletedUnlessAdmin()
    {
        await Ready();
        // A link without a scheme, from a moderator, must survive; the player's link must be
        // deleted.
        var admin = await Post("general", "Moderator", "patch notes at www.example.com/patch");
        var player = await Post("general", "Player", "free silk at http://scam.example.net");
        await WaitFor(async () => Messages(await State(), "general").All(m => (string?)m["id"] != player));
        Assert.Contains(Messages(await State(), "general"), m => (string?)m["id"] == admin);
    }
}

public class DatabaseCommandTests
{
    /// <summary>
    /// Lazy runs the two inserts once for the whole class; inserting per test would list each
    /// command twice in the !commands reply.
    /// </summary>
    static readonly Lazy<Task> rows = new(async () =>
    {
        await Ready();
        await Sql("INSERT INTO SRO_VT_LOG.dbo._DiscordAutoReply (Command, IMG, Descr) VALUES ('!rates', 'https://www.example.com/rates.png', 'Shows the server rates')");
        await Sql("INSERT INTO SRO_VT_LOG.dbo._DiscordAutoReply (Command, IMG, Descr) VALUES ('!event', 'https://www.example.com/event.png', 'Shows the event times')");
    });

    [Fact]
    public async Task CommandListFromAutoReplies()
    {
        await rows.Value;
        await Post("general", "Player", "!commands");
        await WaitFor(async () => Messages(await State(), "general").Any(m => Embed.Author(m) == "Available Commands"
            && Embed.Description(m) == "!rates :Shows the server rates\n!event :Shows the event times\n"));
    }

    [Fact]
    public async Task AutoReplyShowsImage()
    {
        await rows.Value;
        await Post("general", "Player", "!event");
        await WaitFor(async () => Messages(await State(), "general").Any(m => Embed.By(m) && Embed.Image(m) == "https://www.example.com/event.png"));
    }

    [Fact]
    public async Task CharacterProfileOrNotFound()
    {
        await Ready();
        await Post("general", "Player", "!charinfo Hero");
        await Post("general", "Player", "!charinfo Nobody");
        await WaitFor(async () => Messages(await State(), "general").Any(m => (string?)m["content"] == $"No character was found with that name <@{Player}>")
            && Messages(await State(), "general").Any(m => Embed.Author(m) == "Hero"));
        var profile = Messages(await State(), "general").Single(m => Embed.Author(m) == "Hero");
        Assert.Equal("Status=:white_check_mark:|Level=110|Strength=300|Intellect=45|SP=5000|Gold=123456789|Job Type=Hunter|Guild=Legends", Embed.Fields(profile));
    }
}

public class ForwardingUserTests
{
    static int Count(JsonObject state, Func<JsonNode, bool> channel) => state["channels"]!.AsArray().Count(c => channel(c!));
    /// <summary>
    /// Discord values: type 2 is a voice channel, allow 1024 is VIEW_CHANNEL and deny 1048576 is
    /// CONNECT, so members can see the stats but not join.
    /// </summary>
    static bool StatsChannel(JsonNode c) => (int)c["type"]! == 2 && c["overwrites"]!.AsArray().Any(o => (string?)o!["allow"] == "1024" && (string?)o["deny"] == "1048576");
    static int Prompts(JsonObject state) => state["channels"]!.AsArray().Sum(c => c!["messages"]!.AsArray().Count(m => (string?)Embed.First(m!)?["title"] == "react to create ticket" && m!["reactions"]!["📩"] != null));

    [Fact]
    public async Task SetupBuildsRolesCategoriesChannelsAndStats()
    {
        await Ready();
        var before = await State();
        await Post("general", "Owner", "!setupmynewdiscord");
        // Counts are relative to before, since other tests share the guild; setup adds two stats
        // channels and one ticket prompt.
        await WaitFor(async () => Count(await State(), StatsChannel) == Count(before, StatsChannel) + 2 && Prompts(await State()) == Prompts(before) + 1);
        var state = await State();
        foreach (var role in new[] { "Administartors", "Moderators", "Server Boosters", "Guild Master" })
            Assert.Contains(state["roles"]!.AsArray(), r => (string?)r!["name"] == role);
        Assert.Equal(2, state["roles"]!.AsArray().Count(r => (string?)r!["name"] == "Streamers"));
        // Exactly one overwrite picks out the categories setup made; their order is the order they
        // appear in the state.
        var categories = state["channels"]!.AsArray().Where(c => (int)c!["type"]! == 4 && c["overwrites"]!.AsArray().Count == 1).Select(c => (string)c!["name"]!).ToList();
        Assert.Equal(new[] { "INFO", "TICKET", "COMMUNITY", "LANGUAGES", $"{ServerName} STUFF", "LOG" }, categories);
        var placed = state["channels"]!.AsArray().Where(c => (int)c!["type"]! == 0 && c["category"] != null && c["overwrites"]!.AsArray().Count == 1).Select(c => c!).ToList();
        Assert.Equal(39, placed.Count);
        // Each placed channel must carry exactly its parent category's overwrites; Single throws
        // if the parent is missing.
        Assert.All(placed, c => Assert.Equal(
            state["channels"]!.AsArray().Single(k => (string?)k!["id"] == (string?)c["parent_id"])!["overwrites"]!.ToJsonString(), c["overwrites"]!.ToJsonString()));
        Assert.Equal("TICKET", (string?)placed.Single(c => (string?)c["name"] == "create-dm-ticket")["category"]);
        Assert.Equal("LOG", (string?)placed.Single(c => (string?)c["name"] == "welcome")["category"]);
    }

    [Fact]
    public async Task StatsChannelsCreated()
    {
        await Ready();
        int before = Count(await State(), StatsChannel);
        await Post("general", "Owner", "!createserverstatschannels");
        await WaitFor(async () => Count(await State(), StatsChannel) == before + 2);
    }

    [Fact]
    public async Task TicketPromptSent()
    {
        await Ready();
        int before = Prompts(await State());
        await Post("general", "Owner", "!sendticketinitmessage");
        await WaitFor(async () => Prompts(await State()) == before + 1);
    }

    [Fact]
    public async Task ForwardingCommandsFromOthersAreIgnored()
    {
        await Ready();
        var before = await State();
        // A second member with the owner's username but its own ID; its commands must be ignored
        // just like the player's.
        var impostor = await Join("Owner");
        foreach (var command in new[] { "!setupmynewdiscord", "!createserverstatschannels", "!sendticketinitmessage" })
        {
            await Post("general", "Player", command);
            await Post("general", impostor, command);
        }
        await Handled("Streamer", Streamer);
        var after = await State();
        Assert.Equal(before["roles"]!.AsArray().Count, after["roles"]!.AsArray().Count);
        Assert.Equal(Count(before, StatsChannel), Count(after, StatsChannel));
        Assert.Equal(Prompts(before), Prompts(after));
    }
}

public class TicketTests
{
    /// <summary>
    /// A ticket is a "ticket-" channel with a member overwrite (type 1) for this user ID and a
    /// message carrying the lock reaction; null when none is open.
    /// </summary>
    static async Task<JsonNode?> Ticket(string user) =>
        (await State())["channels"]!.AsArray().FirstOrDefault(c => ((string)c!["name"]!).StartsWith("ticket-") && c["overwrites"]!.AsArray().Any(o => (string?)o!["id"] == user && (int)o["type"]! == 1)
            && c["messages"]!.AsArray().Any(m => m!["reactions"]!["🔒"] != null));

    static async Task Open(string username, string emoji)
    {
        var id = await Post("create-dm-ticket", username, "I need help");
        await React(TicketChannel, id, username, emoji);
    }

    static async Task<JsonNode> OpenTicket(string username, string userId)
    {
        await Open(username, "📩");
        await WaitFor(async () => await Ticket(userId) != null);
        return (await Ticket(userId))!;
    }

    [Fact]
    public async Task TicketOpensOncePerMember()
    {
        await Ready();
        var ticket = await OpenTicket("Player", Player);
        // Newest active row for the player is the one behind the ticket just opened.
        int row = Convert.ToInt32(await Sql("SELECT TOP 1 ID FROM SRO_VT_LOG.dbo._DiscordTicket where USERNAME = 'Player' and ISActive = 1 order by ID DESC"));
        // The channel name is the table row ID padded to four digits, e.g. ID 7 gives
        // "ticket-0007".
        Assert.Equal($"ticket-{row:0000}", (string?)ticket["name"]);
        Assert.Equal("TICKET", (string?)ticket["category"]);
        // The @everyone role shares the guild's ID, so this denies VIEW_CHANNEL to everyone not
        // given their own overwrite.
        Assert.Contains(ticket["overwrites"]!.AsArray(), o => (string?)o!["id"] == "200000000000000001" && (string?)o["deny"] == "1024");
        Assert.Equal("ManagerBot", (string?)ticket["messages"]![0]!["reactions"]!["🔒"]![0]);

        // Opening again while a ticket is active adds a table row but no second channel, per the
        // Single below.
        await Open("Player", "🙋");
        await WaitFor(async () => Convert.ToInt32(await Sql("SELECT COUNT(ID) FROM SRO_VT_LOG.dbo._DiscordTicket where USERNAME = 'Player'")) == 2);
        await Handled("Owner", Owner);
        Assert.Single((await State())["channels"]!.AsArray(), c => ((string)c!["name"]!).StartsWith("ticket-") && c["overwrites"]!.ToJsonString().Contains(Player));
    }

    [Fact]
    public async Task LockClosesTicketAndAllowsAnother()
    {
        await Ready();
        var ticket = await OpenTicket("Streamer", Streamer);
        await React((string)ticket["id"]!, (string)ticket["messages"]![0]!["id"]!, "Streamer", "🔒");
        await WaitFor(async () => await Ticket(Streamer) == null);
        await WaitFor(async () => Convert.ToInt32(await Sql("SELECT COUNT(ID) FROM SRO_VT_LOG.dbo._DiscordTicket where USERNAME = 'Streamer' and ISActive = 1")) == 0);
        await Open("Streamer", "🙋");
        await WaitFor(async () => await Ticket(Streamer) != null);

        ticket = (await Ticket(Streamer))!;
        // A moderator's lock also closes the member's ticket, after which a new one can be opened.
        await React((string)ticket["id"]!, (string)ticket["messages"]![0]!["id"]!, "Moderator", "🔒");
        await WaitFor(async () => Convert.ToInt32(await Sql("SELECT COUNT(ID) FROM SRO_VT_LOG.dbo._DiscordTicket where USERNAME = 'Streamer' and ISActive = 1")) == 0);
        await OpenTicket("Streamer", Streamer);
    }
}

public class QueueTests
{
    [Fact]
    public async Task QueuedAnnouncementAsEmbedOrText()
    {
        await Ready();
        // "/NL" in Descr becomes a line break in the embed description, as checked below.
        await Sql("INSERT INTO SRO_VT_LOG.dbo._DiscordAPI (Message, IMG, Descr, Channel_Name, Mention, ISsent, Time) VALUES ('Maintenance tonight', NULL, 'Back at 20:00/NLSee you there', 'general', 1, 0, '2026-01-02 10:00')");
        await Sql("INSERT INTO SRO_VT_LOG.dbo._DiscordAPI (Message, IMG, Descr, Channel_Name, Mention, ISsent, Time) VALUES ('Double drop weekend', NULL, NULL, 'general', 0, 0, '2026-01-01 10:00')");
        // This row has no channel yet must still end marked sent, making three sent rows.
        await Sql("INSERT INTO SRO_VT_LOG.dbo._DiscordAPI (Message, IMG, Descr, Channel_Name, Mention, ISsent, Time) VALUES ('Nowhere to go', NULL, NULL, NULL, 0, 0, '2026-01-03 10:00')");
        await WaitFor(async () => Convert.ToInt32(await Sql("SELECT COUNT(ID) FROM SRO_VT_LOG.dbo._DiscordAPI where ISsent = 1")) == 3);
        await WaitFor(async () => Messages(await State(), "general").Count(m => Embed.By(m) && ((string?)m["content"] == "Double drop weekend" || (string?)m["content"] == "@everyone"
            || Embed.Author(m) == "Maintenance tonight")) == 3);
        Assert.Equal("Back at 20:00\nSee you there", Embed.Description(Messages(await State(), "general").Single(m => Embed.Author(m) == "Maintenance tonight")));
    }

    [Fact]
    public async Task QueuedPollWithThreeReactions()
    {
        await Ready();
        await Sql("INSERT INTO SRO_VT_LOG.dbo._DiscordPoll (Question, Answer1, Answer2, Channel_Name, Issent) VALUES ('Open a new map?', 'Yes', 'No', 'general', 0)");
        // Newest ID is the row just inserted, provided nothing else inserts into the table
        // meanwhile.
        var id = Convert.ToInt32(await Sql("SELECT TOP 1 ID FROM SRO_VT_LOG.dbo._DiscordPoll order by ID DESC"));
        await WaitFor(async () => Messages(await State(), "general").Any(m => Embed.Author(m) == $"{ServerName} POLL #{id}" && m["reactions"]!.AsObject().Count == 3));
        var poll = Messages(await State(), "general").Single(m => Embed.Author(m) == $"{ServerName} POLL #{id}");
        // JsonObject keeps insertion order, so this checks the order the bot added the reactions.
        Assert.Equal(new[] { "👍", "👎", "🙍" }, poll["reactions"]!.AsObject().Select(r => r.Key));
        // StartsWith because more fields follow the two answers.
        Assert.StartsWith("Question:=Open a new map?|1-=:thumbsup_tone1:Yes|2-=:thumbsdown_tone1:No", Embed.Fields(poll));
        await WaitFor(async () => Convert.ToInt32(await Sql($"SELECT Issent FROM SRO_VT_LOG.dbo._DiscordPoll where ID = {id}")) == 1);
    }
}

public class GiveawayTests
{
    [Fact]
    public async Task QueuedGiveawayDrawsWinnerFromReactions()
    {
        await Ready();
        await Sql("INSERT INTO SRO_VT_LOG.dbo._DiscordGiveaway (NUMBER_WINNERS, TIME_RUNTIME, REWARD_TYPE, REWARD_AMOUNT, ISsent) VALUES (2, '1m', 'Silk', 50, 0)");
        var message = await Entered("2x will win 50 Silk", "Player", "Hermit");
        Assert.StartsWith("React with :trophy: to Enter!", Embed.Description(message));
        // Either winner order is accepted.
        await WaitFor(async () => Messages(await State(), "giveaways").Any(m => (string?)m["id"] == (string?)message["id"]
            && Embed.Fields(m) is var f && (f == $"Winner #1=<@{Player}>|Winner #2=<@{Hermit}>" || f == $"Winner #1=<@{Hermit}>|Winner #2=<@{Player}>")), 240);
        Assert.Contains((await State())["dms"]!["Player"]!.AsArray(), m => ((string)m!["content"]!).StartsWith("Congratulations! you have won giveaway"));
        // REWARD_AMOUNT 50 keeps this count apart from other giveaway rows.
        await WaitFor(async () => Convert.ToInt32(await Sql("SELECT COUNT(ID) FROM SRO_VT_LOG.dbo._DiscordGiveaway where ISsent = 1 and REWARD_AMOUNT = 50")) == 1);
    }

    // 25 winners out of 200 entrants: all 25 from the first hundred would be a 1 in 10^8 draw.
    [Fact]
    public async Task WinnersDrawnFromPastTheFirstHundredEntrants()
    {
        await Ready();
        var entrants = new List<string>();
        for (int i = 0; i < 200; i++)
            entrants.Add(await Join($"Entrant{i:000}"));
        await Sql("INSERT INTO SRO_VT_LOG.dbo._DiscordGiveaway (NUMBER_WINNERS, TIME_RUNTIME, REWARD_TYPE, REWARD_AMOUNT, ISsent) VALUES (25, '1m', 'Silk', 5, 0)");
        var message = await Entered("25x will win 5 Silk", entrants.ToArray());
        await WaitFor(async () => Messages(await State(), "giveaways").Any(m => (string?)m["id"] == (string?)message["id"] && Embed.Fields(m).StartsWith("Winner #1=")), 240);
        var winners = Embed.Fields(Messages(await State(), "giveaways").Single(m => (string?)m["id"] == (string?)message["id"])).Split('|');
        Assert.Equal(25, winners.Length);
        // Cuts the ID out of "Winner #n=<@ID>": from after "<@" up to, not including, the closing
        // ">". An index of 100 or more means an entrant past the first hundred.
        Assert.Contains(winners, w => entrants.IndexOf(w[(w.IndexOf("<@") + 2)..^1]) >= 100);
    }

    static async Task<JsonNode> Entered(string prize, params string[] users)
    {
        // The bot's own trophy reaction marks the giveaway as open to entries before anyone
        // reacts.
        await WaitFor(async () => await Embed.Giveaway(prize) is { } m && m["reactions"]!["🏆"] != null);
        var message = (await Embed.Giveaway(prize))!;
        // React needs the channel ID, so find the giveaways channel holding this message.
        var channel = Channels(await State(), "giveaways").Single(c => c["messages"]!.AsArray().Any(m => (string?)m!["id"] == (string?)message["id"]));
        foreach (var user in users)
            await React((string)channel["id"]!, (string)message["id"]!, user, "🏆");
        return message;
    }
}

public class ScheduledGiveawayTests
{
    [Fact]
    public async Task ScheduledGiveawayEndsWithoutWinnersWhenNobodyEntered()
    {
        await Ready();
        await WaitFor(async () => await Embed.Giveaway("1x will win 777 Gold") != null, 240);
        var id = (string?)(await Embed.Giveaway("1x will win 777 Gold"))!["id"];
        await WaitFor(async () => Messages(await State(), "giveaways").Any(m => (string?)m["id"] == id && Embed.Description(m) == "Event ended without winners!"), 240);
    }
}

public class StatsTests
{
    [Fact]
    public async Task StatsChannelsShowOnlinePlayersAndAccounts()
    {
        await Ready();
        await WaitFor(async () =>
        {
            var state = await State();
            return Channels(state, "Players Online: 2").Any() && Channels(state, "Created Accounts: 3").Any();
        }, 240);
    }

    [Fact]
    public async Task ACategoryNamedLikeTheStatsIsPassedOver()
    {
        // Own API instance on its own port, so this test changes no channel in the shared guild.
        var api = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:5082/api/v10/") };
        var discord = Launch(Built("stubs/discord", "DiscordStandIn.dll"), "5082", Root);
        Output? program = null;
        try
        {
            // Retried until the server answers, which also waits for it to start.
            await WaitFor(async () => { try { return (await api.DeleteAsync("channels/400000000000000008")).IsSuccessStatusCode; } catch { return false; } });
            (await api.PostAsJsonAsync("guilds/200000000000000001/channels", new { type = 4, name = "Online Players" })).EnsureSuccessStatusCode();
            (await api.PatchAsJsonAsync("channels/400000000000000009", new { name = "Created Accounts" })).EnsureSuccessStatusCode();
            program = StartProgram("127.0.0.1,1", "http://127.0.0.1:5082/api/v10/", "8:00 PM");
            // With the database unreachable the count is 0, and only the renamed channel gets it.
            await WaitFor(async () => (string?)(await api.GetFromJsonAsync<JsonObject>("channels/400000000000000009"))!["name"] == "Created Accounts: 0", 240);
            Assert.False(program.Process.HasExited);
        }
        finally { program?.Process.Kill(true); discord.Process.Kill(true); }
    }
}
