// Stand-in for Discord's servers, for running Silkroad Discord Manager where Discord can't be reached.
// It holds one guild in memory (read from guild.json beside it) and serves Discord.Net for real:
// the gateway over WebSocket at /gateway and the REST routes the bot calls under /api/v10.
// A control surface under /control lets a person or a test act as guild members and read back the state.
// Usage: dotnet run -- [port]   (port 5080 unless given)
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

int port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 5080;
var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
app.UseWebSockets();
var guild = new Guild(JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "guild.json")))!.AsObject(), port);

app.Map("/gateway", async (HttpContext ctx) =>
{
    if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
    using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
    await guild.Gateway(ws);
});

// No route here checks the bot token, the bot's permissions or a rate limit, and no rate-limit
// headers are sent. Discord answers a bad token with 401 and a missing permission with 403.
var api = app.MapGroup("/api/v10");
api.MapGet("/gateway/bot", () => Results.Json(new { url = $"ws://127.0.0.1:{port}/gateway", shards = 1,
    session_start_limit = new { total = 1000, remaining = 1000, reset_after = 0, max_concurrency = 1 } }));
api.MapPost("/channels/{cid}/messages", async (string cid, HttpRequest req) => { var b = await Body(req); return guild.Do(() => guild.SendMessage(cid, guild.BotId, b)); });
api.MapPatch("/channels/{cid}/messages/{mid}", async (string cid, string mid, HttpRequest req) => { var b = await Body(req); return guild.Do(() => guild.EditMessage(cid, mid, b)); });
api.MapDelete("/channels/{cid}/messages/{mid}", (string cid, string mid) => guild.Do(() => guild.DeleteMessage(cid, mid)));
api.MapPut("/channels/{cid}/messages/{mid}/reactions/{emoji}/{user}", (string cid, string mid, string emoji, string user) =>
    guild.Do(() => guild.React(cid, mid, emoji, user == "@me" ? guild.BotId : user, true)));
api.MapDelete("/channels/{cid}/messages/{mid}/reactions/{emoji}/{user}", (string cid, string mid, string emoji, string user) =>
    guild.Do(() => guild.React(cid, mid, emoji, user == "@me" ? guild.BotId : user, false)));
api.MapGet("/channels/{cid}/messages/{mid}/reactions/{emoji}", (string cid, string mid, string emoji, int? limit, ulong? after) =>
    guild.Do(() => guild.ReactionUsers(cid, mid, emoji, limit ?? 25, after ?? 0)));
api.MapPost("/users/@me/channels", async (HttpRequest req) => { var b = await Body(req); return guild.Do(() => guild.OpenDm(b["recipient_id"]!.ToString())); });
api.MapPost("/guilds/{gid}/roles", async (HttpRequest req) => { var b = await Body(req); return guild.Do(() => guild.CreateRole(b)); });
api.MapPost("/guilds/{gid}/channels", async (HttpRequest req) => { var b = await Body(req); return guild.Do(() => guild.CreateChannel(b)); });
api.MapGet("/channels/{cid}", (string cid) => guild.Do(() => guild.Channel(cid)));
api.MapPatch("/channels/{cid}", async (string cid, HttpRequest req) => { var b = await Body(req); return guild.Do(() => guild.ModifyChannel(cid, b)); });
api.MapDelete("/channels/{cid}", (string cid) => guild.Do(() => guild.DeleteChannel(cid)));
api.MapPut("/channels/{cid}/permissions/{target}", async (string cid, string target, HttpRequest req) => { var b = await Body(req); return guild.Do(() => guild.PutOverwrite(cid, target, b)); });
api.MapFallback((HttpRequest req) =>
{
    Console.WriteLine($"(stand-in) no route for {req.Method} {req.Path}");
    return Results.Json(new { message = "404: Not Found", code = 0 }, statusCode: 404);
});

var control = app.MapGroup("/control");
control.MapPost("/messages", async (HttpRequest req) =>
{
    var b = await Body(req);
    return guild.Do(() => guild.SendMessage(guild.ChannelByName((string)b["channel"]!), guild.MemberByName((string)b["author"]!),
        new JsonObject { ["content"] = (string)b["content"]! }));
});
control.MapPost("/reactions", async (HttpRequest req) =>
{
    var b = await Body(req);
    return guild.Do(() => guild.React((string)b["channel_id"]!, (string)b["message_id"]!, (string)b["emoji"]!, guild.MemberByName((string)b["user"]!), true));
});
control.MapPost("/members", async (HttpRequest req) => { var b = await Body(req); return guild.Do(() => guild.Join((string)b["username"]!)); });
control.MapGet("/state", () => guild.Do(() => guild.State()));

Console.WriteLine($"Discord stand-in listening on http://127.0.0.1:{port} (API at /api/v10/, control at /control)");
app.Run();

static async Task<JsonObject> Body(HttpRequest req) => JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync())?.AsObject() ?? new JsonObject();

class NotFound(string what) : Exception(what);
class Refused(string what, int code) : Exception(what) { public int Code => code; }

class Guild
{
    readonly object gate = new();
    readonly JsonObject guild;
    readonly Dictionary<string, JsonObject> users = new(), members = new(), channels = new();
    readonly Dictionary<string, List<JsonObject>> messages = new();
    readonly Dictionary<string, string> dms = new(); // user id -> DM channel id
    readonly HashSet<string> dmsClosed = new(); // members who take no direct messages from server members
    readonly List<(WebSocket ws, SemaphoreSlim lk)> sockets = new();
    JsonNode presence = new JsonObject();
    long lastId, seq;
    readonly int port;
    public string BotId { get; }
    string Id => (string)guild["id"]!;

    public Guild(JsonObject config, int port)
    {
        this.port = port;
        guild = new JsonObject { ["id"] = config["id"]!.DeepClone(), ["name"] = config["name"]!.DeepClone(), ["owner_id"] = config["owner_id"]!.DeepClone(), ["roles"] = new JsonArray() };
        foreach (var r in config["roles"]!.AsArray())
            guild["roles"]!.AsArray().Add(Role(r!.AsObject()));
        foreach (var m in config["members"]!.AsArray())
        {
            var user = new JsonObject { ["id"] = m!["id"]!.DeepClone(), ["username"] = m["username"]!.DeepClone(), ["global_name"] = m["username"]!.DeepClone(),
                ["discriminator"] = "0", ["avatar"] = m["avatar"]?.DeepClone(), ["bot"] = (bool?)m["bot"] ?? false };
            users[(string)m["id"]!] = user;
            members[(string)m["id"]!] = new JsonObject { ["user"] = user.DeepClone(), ["roles"] = m["roles"]!.DeepClone(), ["joined_at"] = Now(), ["deaf"] = false, ["mute"] = false, ["flags"] = 0, ["pending"] = false };
            if ((bool?)m["bot"] == true) BotId = (string)m["id"]!;
            if ((bool?)m["dms_closed"] == true) dmsClosed.Add((string)m["id"]!);
        }
        foreach (var c in config["channels"]!.AsArray())
            AddChannel(c!.AsObject().DeepClone().AsObject());
        BotId ??= "";
    }

    /// <summary>
    /// Every NotFound becomes code 10003 here, whatever was missing. Discord gives 10003 only for
    /// an unknown channel, and has its own codes for an unknown message, user or member.
    /// </summary>
    public IResult Do(Func<object?> action)
    {
        try
        {
            var result = action();
            return result == null ? Results.NoContent() : Results.Text(((JsonNode)result).ToJsonString(), "application/json");
        }
        catch (NotFound e) { return Results.Json(new { message = "Unknown " + e.Message, code = 10003 }, statusCode: 404); }
        catch (Refused e) { return Results.Json(new { message = e.Message, code = e.Code }, statusCode: 403); }
    }

    static string Now() => DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffffff+00:00");

    string NewId()
    {
        long snow = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1420070400000L) << 22;
        lock (gate) { lastId = Math.Max(lastId + 1, snow); return lastId.ToString(); }
    }

    static JsonObject Role(JsonObject r) => new()
    {
        ["id"] = r["id"]!.DeepClone(), ["name"] = r["name"]!.DeepClone(), ["permissions"] = r["permissions"]?.ToString() ?? "0",
        ["color"] = (uint?)r["color"] ?? 0, ["hoist"] = (bool?)r["hoist"] ?? false, ["position"] = (int?)r["position"] ?? 1,
        ["managed"] = false, ["mentionable"] = (bool?)r["mentionable"] ?? false, ["flags"] = 0
    };

    JsonObject AddChannel(JsonObject c)
    {
        c["guild_id"] = Id;
        c["position"] ??= channels.Count;
        c["permission_overwrites"] = Overwrites(c["permission_overwrites"]);
        c["nsfw"] = (bool?)c["nsfw"] ?? false;
        if (!c.ContainsKey("parent_id")) c["parent_id"] = null;
        if ((int)c["type"]! == 2) { c["bitrate"] ??= 64000; c["user_limit"] ??= 0; }
        channels[(string)c["id"]!] = c;
        messages[(string)c["id"]!] = new List<JsonObject>();
        return c;
    }

    static JsonArray Overwrites(JsonNode? list) => new(list?.AsArray().Select(o => (JsonNode?)new JsonObject
    {
        ["id"] = o!["id"]!.ToString(), ["type"] = (int)o["type"]!, ["allow"] = o["allow"]?.ToString() ?? "0", ["deny"] = o["deny"]?.ToString() ?? "0"
    }).ToArray() ?? []);

    JsonObject Ch(string cid) => channels.TryGetValue(cid, out var c) ? c : throw new NotFound("Channel");
    JsonObject Msg(string cid, string mid) => messages.TryGetValue(cid, out var l) && l.FirstOrDefault(m => (string)m["id"]! == mid) is { } m ? m : throw new NotFound("Message");

    public string ChannelByName(string name)
    {
        lock (gate) return channels.Values.FirstOrDefault(c => (string)c["name"]! == name) is { } c ? (string)c["id"]! : throw new NotFound("Channel");
    }

    public string MemberByName(string name)
    {
        lock (gate) return users.Values.FirstOrDefault(u => (string)u["username"]! == name || (string)u["id"]! == name) is { } u ? (string)u["id"]! : throw new NotFound("Member");
    }

    public JsonObject Channel(string cid) { lock (gate) return (JsonObject)Ch(cid).DeepClone(); }

    // A message as Discord sends it: the member goes along on guild messages dispatched over the gateway.
    JsonObject Render(JsonObject m, bool withMember = false)
    {
        var r = (JsonObject)m.DeepClone();
        string author = (string)m["author_id"]!;
        r.Remove("author_id");
        r["author"] = users[author].DeepClone();
        var reactions = new JsonArray();
        foreach (var (emoji, who) in m["reactions"]!.AsObject())
            if (who!.AsArray().Count > 0)
                reactions.Add(new JsonObject { ["count"] = who.AsArray().Count, ["me"] = who.AsArray().Any(u => (string)u! == BotId), ["me_burst"] = false,
                    ["count_details"] = new JsonObject { ["burst"] = 0, ["normal"] = who.AsArray().Count }, ["burst_colors"] = new JsonArray(), ["emoji"] = new JsonObject { ["id"] = null, ["name"] = emoji } });
        r["reactions"] = reactions;
        if (r["guild_id"] == null) r.Remove("guild_id");
        else if (withMember && members.TryGetValue(author, out var member)) { var mm = (JsonObject)member.DeepClone(); mm.Remove("user"); r["member"] = mm; }
        return r;
    }

    public object SendMessage(string cid, string authorId, JsonObject body)
    {
        JsonObject m;
        lock (gate)
        {
            var c = Ch(cid);
            if (c["recipients"]?[0]?["id"] is { } to && dmsClosed.Contains((string)to!)) throw new Refused("Cannot send messages to this user", 50007);
            // The mentions and mention_roles arrays always stay empty, whatever the content holds.
            // Discord fills them from the mentions in the text.
            m = new JsonObject
            {
                ["id"] = NewId(), ["channel_id"] = cid, ["guild_id"] = c["guild_id"]?.DeepClone(), ["author_id"] = authorId,
                ["content"] = (string?)body["content"] ?? "", ["timestamp"] = Now(), ["edited_timestamp"] = null, ["tts"] = false,
                ["mention_everyone"] = ((string?)body["content"] ?? "").Contains("@everyone"), ["mentions"] = new JsonArray(), ["mention_roles"] = new JsonArray(),
                ["attachments"] = new JsonArray(), ["embeds"] = body["embeds"]?.DeepClone() ?? (body["embed"] is { } e ? new JsonArray(e.DeepClone()) : new JsonArray()),
                ["pinned"] = false, ["type"] = 0, ["flags"] = 0, ["reactions"] = new JsonObject()
            };
            messages[cid].Add(m);
            c["last_message_id"] = m["id"]!.DeepClone();
        }
        Dispatch("MESSAGE_CREATE", Render(m, true));
        lock (gate) return Render(m);
    }

    public object EditMessage(string cid, string mid, JsonObject body)
    {
        JsonObject m;
        lock (gate)
        {
            m = Msg(cid, mid);
            if (body.ContainsKey("content")) m["content"] = (string?)body["content"] ?? "";
            if (body.ContainsKey("embeds")) m["embeds"] = body["embeds"]?.DeepClone() ?? new JsonArray();
            else if (body.ContainsKey("embed")) m["embeds"] = new JsonArray(body["embed"]?.DeepClone());
            m["edited_timestamp"] = Now();
        }
        Dispatch("MESSAGE_UPDATE", Render(m, true));
        lock (gate) return Render(m);
    }

    public object? DeleteMessage(string cid, string mid)
    {
        JsonObject c;
        lock (gate) { c = Ch(cid); messages[cid].Remove(Msg(cid, mid)); }
        Dispatch("MESSAGE_DELETE", new JsonObject { ["id"] = mid, ["channel_id"] = cid, ["guild_id"] = c["guild_id"]?.DeepClone() });
        return null;
    }

    public object? React(string cid, string mid, string emoji, string userId, bool add)
    {
        JsonObject c;
        lock (gate)
        {
            c = Ch(cid);
            var reactions = Msg(cid, mid)["reactions"]!.AsObject();
            if (!reactions.ContainsKey(emoji)) reactions[emoji] = new JsonArray();
            var who = reactions[emoji]!.AsArray();
            var had = who.FirstOrDefault(u => (string)u! == userId);
            if (add == (had != null)) return null;
            if (add) who.Add(userId); else who.Remove(had);
        }
        var d = new JsonObject { ["user_id"] = userId, ["channel_id"] = cid, ["message_id"] = mid, ["emoji"] = new JsonObject { ["id"] = null, ["name"] = emoji }, ["burst"] = false, ["type"] = 0 };
        if (c["guild_id"] != null)
        {
            d["guild_id"] = c["guild_id"]!.DeepClone();
            if (add) lock (gate) d["member"] = members[userId].DeepClone();
        }
        Dispatch(add ? "MESSAGE_REACTION_ADD" : "MESSAGE_REACTION_REMOVE", d);
        return null;
    }

    public object ReactionUsers(string cid, string mid, string emoji, int limit, ulong after)
    {
        lock (gate)
        {
            var who = Msg(cid, mid)["reactions"]![emoji]?.AsArray().Select(u => (string)u!) ?? [];
            // The limit is used as given, with no upper bound. Discord accepts no more than 100.
            return new JsonArray(who.Where(u => ulong.Parse(u) > after).OrderBy(ulong.Parse).Take(limit).Select(u => (JsonNode?)users[u].DeepClone()).ToArray());
        }
    }

    public object OpenDm(string recipient)
    {
        lock (gate)
        {
            if (!users.ContainsKey(recipient)) throw new NotFound("User");
            if (!dms.TryGetValue(recipient, out var cid))
            {
                cid = NewId();
                dms[recipient] = cid;
                channels[cid] = new JsonObject { ["id"] = cid, ["type"] = 1, ["name"] = null, ["last_message_id"] = null, ["recipients"] = new JsonArray(users[recipient].DeepClone()) };
                messages[cid] = new List<JsonObject>();
            }
            return channels[cid].DeepClone();
        }
    }

    public object CreateRole(JsonObject body)
    {
        JsonObject role;
        lock (gate)
        {
            body["id"] = NewId();
            body["name"] ??= "new role";
            role = Role(body);
            guild["roles"]!.AsArray().Add(role);
        }
        Dispatch("GUILD_ROLE_CREATE", new JsonObject { ["guild_id"] = Id, ["role"] = role.DeepClone() });
        return role.DeepClone();
    }

    public object CreateChannel(JsonObject body)
    {
        JsonObject c;
        lock (gate)
        {
            c = AddChannel(new JsonObject
            {
                ["id"] = NewId(), ["type"] = (int?)body["type"] ?? 0, ["name"] = (string)body["name"]!, ["position"] = body["position"]?.DeepClone(),
                ["parent_id"] = body["parent_id"]?.ToString(), ["permission_overwrites"] = body["permission_overwrites"]?.DeepClone(), ["topic"] = body["topic"]?.DeepClone()
            });
        }
        Dispatch("CHANNEL_CREATE", c.DeepClone());
        lock (gate) return c.DeepClone();
    }

    public object ModifyChannel(string cid, JsonObject body)
    {
        JsonObject c;
        lock (gate)
        {
            c = Ch(cid);
            if (body.ContainsKey("name")) c["name"] = (string)body["name"]!;
            if (body.ContainsKey("parent_id")) c["parent_id"] = body["parent_id"]?.ToString();
            if (body.ContainsKey("position")) c["position"] = body["position"]?.DeepClone();
            if (body.ContainsKey("topic")) c["topic"] = body["topic"]?.DeepClone();
            if (body.ContainsKey("permission_overwrites")) c["permission_overwrites"] = Overwrites(body["permission_overwrites"]);
        }
        Dispatch("CHANNEL_UPDATE", c.DeepClone());
        lock (gate) return c.DeepClone();
    }

    public object DeleteChannel(string cid)
    {
        JsonObject c;
        lock (gate) { c = Ch(cid); channels.Remove(cid); messages.Remove(cid); }
        Dispatch("CHANNEL_DELETE", c);
        return c;
    }

    public object? PutOverwrite(string cid, string target, JsonObject body)
    {
        JsonObject c;
        lock (gate)
        {
            c = Ch(cid);
            var list = c["permission_overwrites"]!.AsArray();
            if (list.FirstOrDefault(o => (string)o!["id"]! == target) is { } old) list.Remove(old);
            list.Add(new JsonObject { ["id"] = target, ["type"] = (int?)body["type"] ?? 0, ["allow"] = body["allow"]?.ToString() ?? "0", ["deny"] = body["deny"]?.ToString() ?? "0" });
        }
        Dispatch("CHANNEL_UPDATE", c.DeepClone());
        return null;
    }

    public object Join(string username)
    {
        JsonObject member;
        lock (gate)
        {
            string id = NewId();
            var user = new JsonObject { ["id"] = id, ["username"] = username, ["global_name"] = username, ["discriminator"] = "0",
                ["avatar"] = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(username))).ToLowerInvariant(), ["bot"] = false };
            users[id] = user;
            member = new JsonObject { ["user"] = user.DeepClone(), ["roles"] = new JsonArray(), ["joined_at"] = Now(), ["deaf"] = false, ["mute"] = false, ["flags"] = 0, ["pending"] = false };
            members[id] = member;
        }
        var d = (JsonObject)member.DeepClone();
        d["guild_id"] = Id;
        Dispatch("GUILD_MEMBER_ADD", d);
        return new JsonObject { ["id"] = member["user"]!["id"]!.DeepClone() };
    }

    // The whole state, for a person or a test to read back.
    public object State()
    {
        lock (gate)
        {
            JsonArray Messages(string cid) => new(messages[cid].Select(m => (JsonNode?)new JsonObject
            {
                ["id"] = m["id"]!.DeepClone(), ["author"] = users[(string)m["author_id"]!]["username"]!.DeepClone(), ["content"] = m["content"]!.DeepClone(),
                ["embeds"] = m["embeds"]!.DeepClone(), ["edited"] = m["edited_timestamp"] != null,
                ["reactions"] = new JsonObject(m["reactions"]!.AsObject().Where(r => r.Value!.AsArray().Count > 0).Select(r => KeyValuePair.Create(r.Key,
                    (JsonNode?)new JsonArray(r.Value!.AsArray().Select(u => (JsonNode?)users[(string)u!]["username"]!.DeepClone()).ToArray()))))
            }).ToArray());
            var activity = presence["activities"]?.AsArray().FirstOrDefault();
            return new JsonObject
            {
                ["status"] = activity == null ? null : ((int?)activity["type"] switch { 0 => "Playing ", 1 => "Streaming ", 2 => "Listening to ", 3 => "Watching ", _ => "" }) + (string?)activity["name"],
                ["roles"] = new JsonArray(guild["roles"]!.AsArray().Select(r => (JsonNode?)new JsonObject { ["id"] = r!["id"]!.DeepClone(), ["name"] = r["name"]!.DeepClone(), ["permissions"] = r["permissions"]!.DeepClone() }).ToArray()),
                ["members"] = new JsonArray(users.Values.Select(u => (JsonNode?)new JsonObject { ["id"] = u["id"]!.DeepClone(), ["username"] = u["username"]!.DeepClone(), ["avatar"] = u["avatar"]?.DeepClone() }).ToArray()),
                ["channels"] = new JsonArray(channels.Values.Where(c => (int)c["type"]! != 1).Select(c => (JsonNode?)new JsonObject
                {
                    ["id"] = c["id"]!.DeepClone(), ["name"] = c["name"]!.DeepClone(), ["type"] = c["type"]!.DeepClone(), ["parent_id"] = c["parent_id"]?.DeepClone(),
                    ["category"] = c["parent_id"] is { } pid && channels.TryGetValue(pid.ToString(), out var cat) ? cat["name"]!.DeepClone() : null,
                    ["overwrites"] = c["permission_overwrites"]!.DeepClone(), ["messages"] = Messages((string)c["id"]!)
                }).ToArray()),
                ["dms"] = new JsonObject(dms.Select(d => KeyValuePair.Create((string)users[d.Key]["username"]!, (JsonNode?)Messages(d.Value))))
            };
        }
    }

    void Dispatch(string type, JsonNode data)
    {
        List<(WebSocket, SemaphoreSlim)> targets;
        lock (gate) targets = sockets.ToList();
        foreach (var (ws, lk) in targets)
            Send(ws, lk, () => new JsonObject { ["op"] = 0, ["t"] = type, ["s"] = Interlocked.Increment(ref seq), ["d"] = data.DeepClone() }).Wait();
    }

    static async Task Send(WebSocket ws, SemaphoreSlim lk, Func<JsonObject> frame)
    {
        await lk.WaitAsync();
        try
        {
            if (ws.State == WebSocketState.Open)
                await ws.SendAsync(Encoding.UTF8.GetBytes(frame().ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException) { }
        finally { lk.Release(); }
    }

    // The gateway: HELLO, IDENTIFY answered by READY and GUILD_CREATE, heartbeats acknowledged, presence kept.
    public async Task Gateway(WebSocket ws)
    {
        var lk = new SemaphoreSlim(1, 1);
        await Send(ws, lk, () => new JsonObject { ["op"] = 10, ["d"] = new JsonObject { ["heartbeat_interval"] = 41250 } });
        var buffer = new byte[1 << 16];
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var text = new MemoryStream();
                WebSocketReceiveResult r;
                do
                {
                    r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    text.Write(buffer, 0, r.Count);
                } while (!r.EndOfMessage);
                if (r.MessageType == WebSocketMessageType.Close) break;
                var frame = JsonNode.Parse(text.ToArray())!;
                switch ((int)frame["op"]!)
                {
                    // Heartbeats are only acknowledged. A connection that stops sending them is
                    // never closed here, though Discord would close it.
                    case 1: await Send(ws, lk, () => new JsonObject { ["op"] = 11 }); break;
                    case 3: lock (gate) presence = frame["d"]!.DeepClone(); break;
                    // A resume is always refused as not resumable, so the client has to identify
                    // afresh. Discord resumes a session that is still valid.
                    case 6: await Send(ws, lk, () => new JsonObject { ["op"] = 9, ["d"] = false }); break;
                    case 2:
                        JsonObject ready, create;
                        lock (gate)
                        {
                            if (frame["d"]?["presence"] is JsonObject pr) presence = pr.DeepClone();
                            ready = new JsonObject
                            {
                                ["v"] = 10, ["user"] = users[BotId].DeepClone(), ["session_id"] = Guid.NewGuid().ToString("N"),
                                ["resume_gateway_url"] = $"ws://127.0.0.1:{port}/gateway", ["guilds"] = new JsonArray(new JsonObject { ["id"] = Id, ["unavailable"] = true }),
                                ["private_channels"] = new JsonArray(), ["relationships"] = new JsonArray(), ["read_state"] = new JsonArray(),
                                ["application"] = new JsonObject { ["id"] = BotId, ["flags"] = 0 }
                            };
                            create = (JsonObject)guild.DeepClone();
                            create["unavailable"] = false;
                            create["features"] = new JsonArray();
                            create["emojis"] = new JsonArray();
                            create["stickers"] = new JsonArray();
                            create["afk_timeout"] = 300;
                            create["preferred_locale"] = "en-US";
                            create["joined_at"] = Now();
                            create["member_count"] = members.Count;
                            create["large"] = false;
                            create["members"] = new JsonArray(members.Values.Select(m => (JsonNode?)m.DeepClone()).ToArray());
                            create["channels"] = new JsonArray(channels.Values.Where(c => (int)c["type"]! != 1).Select(c => (JsonNode?)c.DeepClone()).ToArray());
                            foreach (var key in new[] { "threads", "presences", "voice_states", "guild_scheduled_events", "stage_instances" })
                                create[key] = new JsonArray();
                            sockets.Add((ws, lk));
                        }
                        await Send(ws, lk, () => new JsonObject { ["op"] = 0, ["t"] = "READY", ["s"] = Interlocked.Increment(ref seq), ["d"] = ready });
                        await Send(ws, lk, () => new JsonObject { ["op"] = 0, ["t"] = "GUILD_CREATE", ["s"] = Interlocked.Increment(ref seq), ["d"] = create });
                        break;
                }
            }
        }
        catch (WebSocketException) { }
        finally { lock (gate) sockets.RemoveAll(s => s.ws == ws); }
    }
}
