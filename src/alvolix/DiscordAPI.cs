/*
 * Runs a Discord bot on one shared static client. Initialize builds the client, subscribes the
 * event handlers, then logs in and starts, so every other member depends on it having run first.
 * Incoming messages are matched against configured command strings and admin-only setup words, and
 * may also trigger stored auto-replies from the _DiscordAutoReply table. Reactions open and close
 * numbered ticket channels backed by the _DiscordTicket table. The Send helpers are async void,
 * catch their own failures and report them only as a console line, so callers never see an error.
 */
#region

using Discord;
using Discord.Commands;
using Discord.WebSocket;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Zaldazo;

#endregion

namespace alvolix
{
    public class DiscordAPI
    {
        #region("Settings")

        /// <summary>
        /// Null until Initialize assigns it; the handlers and Send helpers all read this one
        /// instance.
        /// </summary>
        public static DiscordSocketClient Client;
        /// <summary>
        /// Built with case-sensitive commands, but the message handler below compares message text
        /// itself instead of going through this service.
        /// </summary>
        private static CommandService Commands;
        /// <summary>
        /// An author whose username is in this list gets no "!live" announcement.
        /// </summary>
        public static List<string> Streamers = new List<string>();

        /// <summary>
        /// GetChannelIdByName declares a local of the same name, which shadows this field inside
        /// that method.
        /// </summary>
        public static ulong ChannelID;

        /// <summary>
        /// Async void: the caller cannot await login, and any exception from building the client,
        /// logging in or starting is reduced to one console line.
        /// </summary>
        public static async void Initialize()
        {
            try
            {
                // GuildMembers is the intent Discord requires for UserJoined events, and
                // MessageContent is needed for socketMessage.Content to hold text. When
                // DISCORD_API_URL is empty, REST calls use the library's own base URL; otherwise
                // every REST request goes to the configured one.
                Client = new DiscordSocketClient(new DiscordSocketConfig { LogLevel = LogSeverity.Info, GatewayIntents = GatewayIntents.AllUnprivileged | GatewayIntents.GuildMembers | GatewayIntents.MessageContent, RestClientProvider = url => Discord.Net.Rest.DefaultRestClientProvider.Instance(main.DISCORD_API_URL == string.Empty ? url : main.DISCORD_API_URL) });
                Commands = new CommandService(new CommandServiceConfig
                {
                    CaseSensitiveCommands = true,
                    DefaultRunMode = RunMode.Async,
                    LogLevel = LogSeverity.Debug
                });

                // Handlers are attached before login so no event from the first gateway session is
                // missed.
                Client.Ready += Client_Ready;
                Client.Log += Client_Log;
                Client.UserJoined += Client_UserJoined;
                Client.MessageReceived += ClientOnMessageReceived;
                Client.ReactionAdded += Client_ReactionAdded;

                // Login must complete before StartAsync. The gateway connection then carries on in
                // the background, and Client_Ready fires later.
                await Client.LoginAsync(TokenType.Bot, main.DISCORD_TOKEN);
                await Client.StartAsync();
            }
            catch
            {
                Console.WriteLine("Failed to initialize discord bot.");
            }
        }

        #endregion
        
        #region("Functions")

        /// <summary>
        /// Shows the server name as the bot's "Playing" status. The empty second argument means no
        /// stream URL.
        /// </summary>
        public static async Task Client_Ready()
        {
            await Client.SetGameAsync(main.SERVER_NAME + "", "", ActivityType.Playing);
        }

        /// <summary>
        /// Handles two cases: any reaction by a non-bot in the ticket-system channel opens a
        /// ticket, with no check of which emoji was used, and the lock emoji in a "ticket-" channel
        /// closes it.
        /// </summary>
        public static async Task Client_ReactionAdded(Cacheable<IUserMessage, ulong> messageCache,
            Cacheable<IMessageChannel, ulong> channelCache, SocketReaction reaction)

        {
            // The channel may not be in the cache, so it is fetched when missing.
            var messageChannel = await channelCache.GetOrDownloadAsync();
            if (messageChannel.Name == main.TICKET_SYSTEM_CHANNEL_NAME)
            {
                var user = reaction.User.Value as SocketGuildUser;
                if (!user.IsBot)
                {
                    // The insert is awaited before the select runs, so the select sees the new
                    // row, and DESC picks the newest ID for that username.
                    var tickets = new ticketsystem();
                    await Task.Run(async () =>
                    {
                        await basic.exec("Insert into " + main.MSSQL_LOG_DB + ".dbo._DiscordTicket(USERNAME,ISActive) Values ('"+SqlText(user.Username)+"',1)");
                    });
                    // Result blocks this handler's thread until the ID query returns.
                    var id = Task.Run(async () =>
                        await basic.prod_int("SELECT TOP 1 ID FROM " + main.MSSQL_LOG_DB + ".dbo._DiscordTicket where USERNAME = '"+SqlText(user.Username)+"' order by ID DESC")).Result;
                    // The format pads to at least four digits: ID 7 gives "0007" and channel
                    // "ticket-0007", while ID 12345 stays "12345".
                    var ticketnumber = id.ToString("0000");
                    await tickets.OpenTicket(user, "ticket-"+ticketnumber);
                }
            }

            else if (messageChannel.Name.StartsWith("ticket-"))
            {
                // Any other emoji in a ticket channel is ignored.
                if ("🔒" == reaction.Emote.Name)
                {
                    var user = reaction.User.Value as SocketGuildUser;

                    if (!user.IsBot)
                    {
                        // The channel is deleted before the owner lookup, so a failure later in
                        // this branch still leaves the channel removed.
                        var channel = Client.GetChannel(messageChannel.Id) as SocketTextChannel;
                        await channel.DeleteAsync();
                        // int.Parse accepts leading zeros, so a suffix of "0007" becomes 7, the ID
                        // the ticket was opened with.
                        var owner = await basic.prod_string("SELECT USERNAME FROM " + main.MSSQL_LOG_DB + ".dbo._DiscordTicket where ID = " + int.Parse(basic.TextAfter(messageChannel.Name, "-")));
                        ticketsystem.ActiveTickets.Remove(owner);
                        await Task.Run(async () =>
                        {
                            // The update targets the username, so it clears IsActive on every
                            // ticket row of that owner, not only this ID.
                            await basic.exec("Update " + main.MSSQL_LOG_DB + ".dbo._DiscordTicket set IsActive =0 where USERNAME = '"+SqlText(owner)+"'");
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Each welcome is switched on by its own config string compared case-insensitively with
        /// "true". Neither send is awaited, so the Task.Run finishes without waiting for delivery.
        /// </summary>
        public static async Task Client_UserJoined(SocketGuildUser user)
        {
            await Task.Run(() =>
            {
                if (main.SEND_WELCOME_MESSAGE_PRIVATE.ToLower() == "true")
                {
                    var Embed = new EmbedBuilder();
                    Embed.WithColor(255, 0, 0);
                    Embed.WithDescription("```fix\nPlease dont use any external links!```");
                    // The embed matches the one SendLinks posts, except that there is no footer.
                    Embed.WithAuthor("Official " + @main.SERVER_NAME + " Links!", "", main.WEBSITE_LINK + "");
                    Embed.AddField("Discord", "[click here](" + @main.DISCORD_LINK + ")", true);
                    Embed.AddField("Elitepvpers", "[click here](" + @main.ELITEPVPERS_LINK + ")", true);
                    Embed.AddField("Facebook", "[click here](" + @main.FACEBOOK_LINK + ")", true);
                    Embed.AddField("Website", "[click here](" + @main.WEBSITE_LINK + ")", false);
                    Embed.AddField("Downloads",
                        "Mega: [clickhere](" + @main.MEGA_DOWNLOAD_LINK + ")\n" +
                        "Drive: [clickhere](" + @main.GOOGLEDRIVE_DOWNLOAD_LINK + ")\n" +
                        "Files: [clickhere](" + @main.FILESFM_DOWNLOAD_LINK + ")",
                        false);
                    Embed.WithImageUrl(main.IMAGE_LINKS + "");
                    Embed.WithThumbnailUrl(main.GAME_LOGO_DIRECTLINK + "");
                    user.SendMessageAsync(
                        "Welcome to " + main.SERVER_NAME + "\nWe wish you to have a great fun at our server!", false,
                        Embed.Build());
                }

                if (main.SEND_WELCOME_MESSAGE_CHANNEL.ToLower() == "true")
                {
                    // The channel is found by name through GetChannelIdByName, which returns 0
                    // when no channel has that name.
                    var channelid = GetChannelIdByName(main.WELCOME_MESSAGE_CHANNEL_NAME);
                    var channel = Client.GetChannel(channelid) as SocketTextChannel;
                    channel.SendMessageAsync("Welcome " + user.Mention + " to the server!");
                }
            });
        }

        #region("Messages")

        /// <summary>
        /// Every check below is a separate if, so one message can trigger several actions; for
        /// example, text equal to COMMANDS_COMMAND also goes through the auto-reply lookup at the
        /// end. Messages from bots are skipped entirely.
        /// </summary>
        public static async Task ClientOnMessageReceived(SocketMessage socketMessage)
        {
            await Task.Run(() =>
            {
                if (!socketMessage.Author.IsBot)
                {
                    var message = socketMessage.Content;

                    // Every non-bot message in the suggestion channel gets a check and a cross
                    // reaction for voting. The reaction calls are not awaited.
                    if (main.ALLOW_BOT_REACTION_SUGGESTION.ToLower() == "true")
                    {
                        if (socketMessage.Channel.Name == main.SUGGESTION_CHANNEL_NAME)
                        {
                            var cross = new Emoji("❌");
                            var check = new Emoji("✅");
                            socketMessage.AddReactionAsync(check);
                            socketMessage.AddReactionAsync(cross);
                        }
                    }

                    // Setup commands need both the exact FORWARDING_USERNAME and Administrator
                    // permission.
                    if (message == "!setupmynewdiscord")
                    {
                        var user = socketMessage.Author as SocketGuildUser;

                        if (user.Username == main.FORWARDING_USERNAME && user.GuildPermissions.Administrator)
                        {
                            var setup = new newdiscord();
                            setup.Initnewdiscord(user);
                        }
                    }

                    // Expects a mention such as "<@!42>". LastIndexOfAny finds '!' at index 2, so
                    // aStart is 3; '>' is at 5, so Substring(3, 2) gives "42". Without a '>', the
                    // length is negative and Substring throws.
                    if (message.StartsWith(main.AVATAR_COMMAND))
                    {
                        var userping = basic.TextAfter(message, " ");
                        var aStart = userping.LastIndexOfAny(new[] { '@', '!' }) + 1;
                        var aEnd = userping.LastIndexOf(">");
                        var aResult = userping.Substring(aStart, aEnd - aStart);
                        
                        SendAvatar(socketMessage.Channel.Id, UInt64.Parse(aResult));
                    }

                    // Lists every auto-reply as "command :description". The rows and the count
                    // come from separate queries.
                    if (message == main.COMMANDS_COMMAND)
                    {
                        var autoreply = "";
                        var t = Task.Run(async () =>
                            await basic.GetList("SELECT * FROM " + main.MSSQL_LOG_DB +".dbo._DiscordAutoReply")).Result;
                        
                        var c = Task.Run(async () =>
                            await basic.prod_int("SELECT COUNT(ID) FROM " + main.MSSQL_LOG_DB +".dbo._DiscordAutoReply")).Result;

                        // i is compared with c before it is incremented. With 3 rows and c = 3,
                        // the loop ends on its own after i = 2, and the break fires only if the
                        // row list is longer than the count.
                        int i = 0;
                        foreach (DataRow dr in t.Rows)
                        {
                            var command = dr["Command"].ToString();
                            var descr = dr["Descr"].ToString();
                                                            autoreply += command + " :" + descr + "\n";

                                                           if (i == c)
                                               break;

                            i++;
                        }


                        SendEmbed(socketMessage.Channel.Id, "Available Commands","","" +
                                     autoreply+ "" , "", "", 1);
                    }

                    if (message == "!createserverstatschannels")
                    {
                        var user = socketMessage.Author as SocketGuildUser;

                        if (user.Username == main.FORWARDING_USERNAME && user.GuildPermissions.Administrator)
                        {
                            // Creates two voice channels whose names start at zero. Result waits
                            // for each to exist so an @everyone permission overwrite can be added
                            // to it.
                            var voicechannel_1 = user.Guild.CreateVoiceChannelAsync("Online Players: 0");
                            var voicechannel_2 = user.Guild.CreateVoiceChannelAsync("Created Accounts: 0");
                            voicechannel_1.Result.AddPermissionOverwriteAsync(user.Guild.EveryoneRole,ticketsystem.GetEveryOnePermissions_allow());
                            voicechannel_2.Result.AddPermissionOverwriteAsync(user.Guild.EveryoneRole,ticketsystem.GetEveryOnePermissions_allow());
                        }
                    }
                    // Posts the ticket prompt. SendEmbedTicket adds the 📩 reaction that users
                    // click, and Client_ReactionAdded turns that click into a ticket.
                    if (message == "!sendticketinitmessage")
                    {
                        var user = socketMessage.Author as SocketGuildUser;

                        if (user.Username == main.FORWARDING_USERNAME && user.GuildPermissions.Administrator)
                        {
                            var channelid = GetChannelIdByName(main.TICKET_SYSTEM_CHANNEL_NAME);
                            SendEmbedTicket(channelid,
                                            "To create a ticket please react with :envelope_with_arrow: " +
                                            "\n*you cannot have more than 1 ticket running",
                                            main.SERVER_NAME + "", "react to create ticket");
                        }
                    }

                    if (message ==  main.LINKS_COMMAND)
                        SendLinks(socketMessage.Channel.Id);


                    // Role names are matched with Contains, so a partial match counts. A user with
                    // two matching roles gets two announcements.
                    if (message.StartsWith("!live"))
                    {
                        var user = socketMessage.Author as SocketGuildUser;

                        foreach (var role in user.Roles)
                        {
                            if (role.ToString().Contains(main.LIVE_STREAMER_ROLE))
                            {

                                if (!Streamers.Contains(socketMessage.Author.Username + ""))
                                {
                                    // Extract Substring from Text  
                                    var result = basic.TextAfter(message, " ");
                                    var channelid = GetChannelIdByName(main.LIVE_STREAMERS_CHANNEL);
                                    SendMessage(channelid,
                                        "@everyone " + socketMessage.Author.Mention + " Just Went Live! " + result);
                                }

                            }
                        }
                    }


                    // The text after the space is used as the character name and passed to
                    // SendCharProfile together with the caller's mention.
                    if (message.StartsWith(main.CHARINFOR_COMMAND + ""))
                    {
                        // Extract Substring from Text  
                        var result = basic.TextAfter(message, " ");
                        SendCharProfile(socketMessage.Channel.Id, result, socketMessage.Author.Mention + "");
                    }

                    if (main.DELETE_MESSAGE_LINKS.ToLower() == "true")
                    {
                        // The test is plain substring matching, so text such as "http" or ".net"
                        // anywhere in the message counts as a link.
                        if (message.Contains("http") || message.Contains("www.") || message.Contains(".com") ||
                            message.Contains(".net"))
                        {
                            // Despite its name, admin ends true, and the message is deleted, only
                            // when no role name contains "Admin". An admin role found at any point
                            // sets it false and stops the loop. Because Roles includes @everyone,
                            // the loop always runs at least once.
                            var admin = false;
                            var user = socketMessage.Author as SocketGuildUser;
                            foreach (var role in user.Roles)
                            {
                                if (role.ToString().Contains("Admin"))
                                {
                                    admin = false;
                                    break;
                                }
                                else
                                {
                                    admin = true;
                                }
                            }

                            if (admin)
                            {
                                socketMessage.DeleteAsync();
                            }
                        }
                    }

                    // Looks for stored replies whose Command equals the whole message. Each
                    // matching row posts its IMG value as an embed image.
                    var tr = Task.Run(async () =>
                        await basic.GetList("SELECT * FROM " + main.MSSQL_LOG_DB +".dbo._DiscordAutoReply where Command = '" + SqlText(message) + "'")).Result;

                    foreach (DataRow dr in tr.Rows)
                    {
                        var img = dr["IMG"].ToString();
                        SendEmbed(socketMessage.Channel.Id,"","","",img,"",1);
                    }
                    
                }
            });
        }

        #endregion

        /// <summary>
        /// Log messages are discarded. The handler returns an already completed task so the
        /// client's logging never waits.
        /// </summary>
        private static Task Client_Log(LogMessage Message)
        {
            var t = new TaskCompletionSource<bool>();
            t.SetResult(true);
            return t.Task;
        }

        /* HELPER FUNCTIONS */

        private static string SqlText(string value)
        {
            // Null becomes empty, and each quote is doubled so the value stays inside one T-SQL
            // string literal: "it's" becomes "it''s".
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Scans every channel of every guild without stopping early, so when names repeat the last
        /// match wins; 0 means none was found.
        /// </summary>
        public static ulong GetChannelIdByName(string ChannelName)
        {
            ulong ChannelID = 0;

            foreach (var Guild in Client.Guilds)
            foreach (var Channel in Guild.Channels)
                if (Channel.Name == ChannelName)
                    ChannelID = Channel.Id;

            return ChannelID;
        }

        /// <summary>
        /// Has no zero-ID check: a failed cast leaves channel null, and the resulting exception is
        /// caught and printed.
        /// </summary>
        public static async void SendMessage(ulong ChannelID,string Message)
        {
            try
            {
                var channel = Client.GetChannel(ChannelID) as IMessageChannel;

                await channel.SendMessageAsync(Message + "");
            }
            catch
            {
                Console.WriteLine("Discord: Error while sending message to channel, ?");
            }
        }
        
        /// <summary>
        /// ChannelID 0, as returned by a failed name lookup, skips sending.
        /// </summary>
        public static async void SendEmbed(ulong ChannelID,string Author = "", string Footer = "", string Desc = "", string ImageUrl = "", string Thumbnail = "",int type = 0)
        {
            try
            {
                 if (ChannelID != 0)
                 {
                     var Embed = new EmbedBuilder();
                     Embed.WithColor(255, 0, 0);
                     if (!string.IsNullOrEmpty(Author)) Embed.WithAuthor(Author);
                     Embed.WithDescription(Desc + "");
                     // An empty thumbnail argument falls back to the bot's own avatar.
                     Embed.WithThumbnailUrl(string.IsNullOrEmpty(Thumbnail) ? Client.CurrentUser.GetAvatarUrl() : Thumbnail);
                     Embed.WithCurrentTimestamp();
                     Embed.WithImageUrl(ImageUrl + "");
                     // The given footer text is followed by a fixed suffix, and the bot's avatar
                     // is used as the footer icon.
                     Embed.WithFooter(Footer + " .. MANAGER BOT | BY ALVOLIX", Client.CurrentUser.GetAvatarUrl());
                     var chnl = Client.GetChannel(ChannelID) as IMessageChannel;
                     await chnl.SendMessageAsync("", false, Embed.Build());
                 }
            }
            catch
            {
                Colored.WriteConsole("Discord: Error while sending embed to channel, check image link ????", "red");
            }
        }

        /// <summary>
        /// Sends a green embed, then adds 📩 to the returned message. The reaction must wait for the
        /// send so there is a message to attach it to.
        /// </summary>
        public static async void SendEmbedTicket(ulong ChannelID, string Desc = "", string Footer = "", string Title = "")
        {
            try
            {
                if (ChannelID != 0)
                {
                    var Embed = new EmbedBuilder();
                    Embed.WithColor(0, 255, 0);
                    Embed.WithTitle(Title + "");
                    Embed.WithDescription(Desc + "");
                    Embed.WithFooter(Footer + " .. MANAGER BOT | BY ALVOLIX", Client.CurrentUser.GetAvatarUrl());
                    var chnl = Client.GetChannel(ChannelID) as IMessageChannel;


                    var message = await chnl.SendMessageAsync("", false, Embed.Build());


                    var ticket = new Emoji("📩");
                    await message.AddReactionAsync(ticket);

                }
            }
            catch
            {
                Colored.WriteConsole("Discord: Error while sending embed to channel, check image link ????", "red");
            }
        }

        /// <summary>
        /// GetUser reads the client's cache, so an unknown ID gives null and the exception ends in
        /// the catch.
        /// </summary>
        public static async void SendAvatar(ulong ChannelID, ulong id)
        {
            try
            {
                if (ChannelID != 0)
                {
                    var Embed = new EmbedBuilder();
                    Embed.WithColor(255, 0, 0);
                    Embed.WithImageUrl(Client.GetUser(id).GetAvatarUrl());
                    Embed.WithFooter("MANAGER BOT | BY ALVOLIX", null);

                    var chnl = Client.GetChannel(ChannelID) as IMessageChannel;
                    await chnl.SendMessageAsync("", false, Embed.Build());
                }
            }
            catch
            {
                Colored.WriteConsole("Discord: Error while sending embed to channel, check image link ????", "red");
            }
        }

        /// <summary>
        /// Adds three fields and three reactions, one per answer, each awaited so they appear in
        /// the same order.
        /// </summary>
        public static async void SendPoll(ulong ChannelID, int id = 0, string Question = "", string answer1 = "",
            string answer2 = "")
        {
            try
            {
                if (ChannelID != 0)
                {
                    var Embed = new EmbedBuilder();
                    Embed.WithColor(255, 0, 0);
                    Embed.WithAuthor(@main.SERVER_NAME + " POLL #" + $"{id}");
                    Embed.AddField("Question:", Question);
                    Embed.AddField("1-", ":thumbsup_tone1:" + answer1, true);
                    Embed.AddField("2-", ":thumbsdown_tone1:" + answer2, true);
                    Embed.AddField("3-", ":person_shrugging: I dont care.", true);
                    Embed.WithCurrentTimestamp();
                    Embed.WithFooter(
                        "This poll is made only to receive your feedback, its outcome won't determine the final decision. MANAGER BOT | BY ALVOLIX");

                    var chnl = Client.GetChannel(ChannelID) as IMessageChannel;

                    var pollMessage = await chnl.SendMessageAsync("", false, Embed.Build());

                    var emoji = new Emoji("👍");
                    await pollMessage.AddReactionAsync(emoji);
                    emoji = new Emoji("👎");
                    await pollMessage.AddReactionAsync(emoji);
                    emoji = new Emoji("🙍");
                    await pollMessage.AddReactionAsync(emoji);
                }
            }
            catch
            {
                Colored.WriteConsole("Discord: Error while sending embed to channel, check image link ????", "red");
            }
        }

        /// <summary>
        /// Runs the _getcharinfo procedure and sends one embed per returned row; columns x1 to x9
        /// fill the labelled fields. No rows means nothing is sent.
        /// </summary>
        public static async void SendCharProfile(ulong ChannelID, string charname = "", string sender = "")
        {
            try
            {
                if (ChannelID != 0)
                {
	                var CharInfo = Task.Run(async () =>
		                await basic.GetList("Exec ["+ main.MSSQL_LOG_DB +"].[dbo].[_getcharinfo] '"+SqlText(charname)+"'")).Result;

                    foreach (DataRow dts in CharInfo.Rows)
                    {
                        var job = "";
                        var status = dts["x1"].ToString();
                        var level = dts["x2"].ToString();
                        var jobtype = dts["x3"].ToString();
                        var sp = dts["x4"].ToString();
                        var guild = dts["x5"].ToString();
                        var gold = dts["x6"].ToString();
                        var streng = dts["x7"].ToString();
                        var inte = dts["x8"].ToString();
                        var refobjid = dts["x9"].ToString();

                        if (guild == "")
                        {
                            guild = "~NOGUILD~";
                        }

                        // An empty level is taken as "no character". A notice is sent, and break
                        // ends the loop without checking any further rows.
                        if (level == "")
                        {
                            SendMessage(ChannelID, "No character was found with that name " + sender +"");
                            break;
                        }

                        // Job codes 1, 2 and 3 map to named jobs; anything else shows "~NOJOB~".
                        if (jobtype == "1")
                        {
                            job = "Trader";
                        }
                        else if (jobtype == "2")
                        {
                            job = "Hunter";
                        }
                        else if (jobtype == "3")
                        {
                            job = "Thief";
                        }
                        else
                        {
                            job = "~NOJOB~";
                        }

                        // Only the exact text "Offline" shows the blocked icon; any other value,
                        // including empty, shows the check mark.
                        if (status == "Offline")
                            status = ":no_entry_sign:";
                        else
                            status = ":white_check_mark:";

                        var Embed = new EmbedBuilder();
                        Embed.WithColor(255, 0, 0);
                        Embed.WithAuthor(charname + "", "");
                        // The thumbnail is an image named after the refobjid value.
                        Embed.WithThumbnailUrl("https://silkroad.gameserver.example/images/sro/char/" + refobjid + ".gif");
                        Embed.AddField("Status", status, true);
                        Embed.AddField("Level", level, true);
                        Embed.AddField("Strength", streng, true);
                        Embed.AddField("Intellect", inte, true);
                        Embed.AddField("SP", sp, true);
                        Embed.AddField("Gold", gold, true);
                        Embed.AddField("Job Type", job, true);
                        Embed.AddField("Guild", guild, true);

                        Embed.WithFooter("MANAGER BOT | BY ALVOLIX", null);

                        var chnl = Client.GetChannel(ChannelID) as IMessageChannel;
                        await chnl.SendMessageAsync("", false, Embed.Build());
                    }
                }
            }
            catch
            {
                Colored.WriteConsole("Discord: Error while sending char profile", "red");
            }
        }

        /// <summary>
        /// Unlike most other helpers, this one has no zero-ID check, so an unknown channel ends in
        /// the catch and prints the char-profile message.
        /// </summary>
        public static async void SendLinks(ulong ChannelID)
        {
            try
            {
                var Embed = new EmbedBuilder();
                Embed.WithColor(255, 0, 0);
                Embed.WithDescription("```fix" +
                                      "\nPlease dont use any external links!" +
                                      "```");
                Embed.WithAuthor("Official " + @main.SERVER_NAME +  " Links!", "", main.WEBSITE_LINK + "");
                Embed.AddField("Discord", "[click here](" + @main.DISCORD_LINK + ")", true);
                Embed.AddField("Elitepvpers", "[click here](" + @main.ELITEPVPERS_LINK + ")", true);
                Embed.AddField("Facebook", "[click here](" + @main.FACEBOOK_LINK + ")", true);
                Embed.AddField("Website", "[click here](" + @main.WEBSITE_LINK + ")", false);
                 Embed.AddField("Downloads",
                    "Mega: [clickhere](" + @main.MEGA_DOWNLOAD_LINK + ")\n" +
                    "Drive: [clickhere](" + @main.GOOGLEDRIVE_DOWNLOAD_LINK + ")\n" +
                    "Files: [clickhere](" + @main.FILESFM_DOWNLOAD_LINK + ")",
                    false);
                Embed.WithFooter("MANAGER BOT | BY ALVOLIX", null);
                Embed.WithImageUrl(main.IMAGE_LINKS + "");
                Embed.WithThumbnailUrl(main.GAME_LOGO_DIRECTLINK + "");
                var chnl = Client.GetChannel(ChannelID) as IMessageChannel;
                await chnl.SendMessageAsync("", false, Embed.Build());
            }
            catch
            {
                Colored.WriteConsole("Discord: Error while sending char profile", "red");
            }
        }

        #endregion
    }
}
