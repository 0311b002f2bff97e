/*
 * Builds a full server layout in one pass: five hoisted roles with fixed guild-wide permission
 * sets, six categories whose @everyone overwrites set each area's access, thirty-nine text
 * channels and two voice counter channels. Initnewdiscord runs strict phases in this order: roles,
 * categories, category overwrites, text channels, moving channels into categories, then syncing
 * each channel to its category, so every text channel ends up with its category's @everyone
 * overwrite. The static helpers only build permission values and touch no guild state. Progress
 * goes to the console through alvolix.Colored, and a ticket prompt is posted through
 * alvolix.DiscordAPI once the channels exist.
 */
using Discord;
using Discord.WebSocket;
using System;
using System.Threading.Tasks;

namespace Zaldazo
{
    /// <summary>
    /// Holds no fields, so each call to Initnewdiscord depends only on the guild of the user it is
    /// given.
    /// </summary>
    public class newdiscord
    {
        /// <summary>
        /// Only user.Guild is read, so which member is passed does not change the result. Every
        /// request is awaited in turn, so a failing request throws out of the method and leaves
        /// everything made before it in place while later phases do not run. Nothing checks for
        /// roles or channels that already exist, and Discord accepts repeated names, so a second
        /// call creates a second full set.
        /// </summary>
        public async Task Initnewdiscord(SocketGuildUser user)
        {
            //Create roles 
            alvolix.Colored.WriteConsole("Creating Roles and assigining permissions...", "blue");
            // Roles are created one at a time in this order, and isHoisted lists each role's
            // members as a separate group. Role permissions add up across a member's roles and
            // @everyone, so a false flag in a role only withholds that right and does not remove
            // one granted elsewhere.
            await user.Guild.CreateRoleAsync("Administartors",
                adminPermissions(),
                color: Color.Red,
                isHoisted: true);

            await user.Guild.CreateRoleAsync("Moderators",
                modsPermissions(),
                color: Color.Green,
                isHoisted: true);

            await user.Guild.CreateRoleAsync("Server Boosters",
                serverboostersPermissions(),
                color: Color.Purple,
                isHoisted: true);

            // Streamers and Guild Master below reuse the booster set, so any change to
            // serverboostersPermissions changes all three roles at once.
            await user.Guild.CreateRoleAsync("Streamers",
                serverboostersPermissions(),
                color: Color.DarkPurple,
                isHoisted: true);

            await user.Guild.CreateRoleAsync("Guild Master",
                serverboostersPermissions(),
                color: Color.Orange,
                isHoisted: true);

            alvolix.Colored.WriteConsole("Succesfully Created Roles and assigined permissions...", "blue");
            // Pauses three seconds after the roles, and each later phase pauses one second. No
            // later step uses a value from these waits.
            await Task.Delay(3000);

            //Create Categories
            alvolix.Colored.WriteConsole("Creating Categories...", "blue");
            // The returned categories are kept so their Ids can become channel parents later and
            // so an overwrite can be added to each of them.
            var category1 = await user.Guild.CreateCategoryChannelAsync("INFO");
            var category2 = await user.Guild.CreateCategoryChannelAsync("TICKET");
            var category3 = await user.Guild.CreateCategoryChannelAsync("COMMUNITY");
            var category4 = await user.Guild.CreateCategoryChannelAsync("LANGUAGES");
            // The name is alvolix.main.SERVER_NAME with " STUFF" appended, e.g. a SERVER_NAME of
            // "Zal" gives "Zal STUFF". This category later holds logs and crew-chat.
            var category5 = await user.Guild.CreateCategoryChannelAsync(alvolix.main.SERVER_NAME + " STUFF");
            var category6 = await user.Guild.CreateCategoryChannelAsync("LOG");
            alvolix.Colored.WriteConsole("Successfully Created Categories...", "green");
            await Task.Delay(1000);

            //Assign Permissions Categories
            alvolix.Colored.WriteConsole("Assigining Permissions To Categories...", "blue");
            // Each category gets exactly one overwrite, for the @everyone role. These must exist
            // before the sync phase, because syncing copies a category's overwrites onto its
            // channels; overwrites added after the sync would not reach the channels.
            await category1.AddPermissionOverwriteAsync(user.Guild.EveryoneRole, InfoPermissions());
            await category2.AddPermissionOverwriteAsync(user.Guild.EveryoneRole, TicketPermissions());
            await category3.AddPermissionOverwriteAsync(user.Guild.EveryoneRole, CommunityPermissions());
            await category4.AddPermissionOverwriteAsync(user.Guild.EveryoneRole, LanguagesPermissions());
            // Denies viewChannel to @everyone, and no role overwrite is added to allow it back, so
            // after syncing logs and crew-chat are hidden from every member who lacks the
            // administrator flag.
            await category5.AddPermissionOverwriteAsync(user.Guild.EveryoneRole, ServerStuffPermissions());
            // LOG gets the read-only set (view and react, no sending), and welcome is the channel
            // placed under it below.
            await category6.AddPermissionOverwriteAsync(user.Guild.EveryoneRole, LogPermissions());
            alvolix.Colored.WriteConsole("Successfully Assigined Permissions To Categories...", "green");
            await Task.Delay(1000);

            //Channels
            //INFO Channels
            alvolix.Colored.WriteConsole("Creating Channels...", "blue");
            // Channels are created at guild top level with no parent and are moved into categories
            // by Id afterwards. The variable numbers follow the later category mapping rather than
            // creation order: channel36 is created in this group but goes under TICKET.
            var channel1 = await user.Guild.CreateTextChannelAsync("🌟-announcements");
            var channel2 = await user.Guild.CreateTextChannelAsync("tr-announcements");
            var channel3 = await user.Guild.CreateTextChannelAsync("rules");
            var channel4 = await user.Guild.CreateTextChannelAsync("event-bot");
            var channel5 = await user.Guild.CreateTextChannelAsync("links");
            var channel6 = await user.Guild.CreateTextChannelAsync("giveaways");
            var channel7 = await user.Guild.CreateTextChannelAsync("silk-prices");
            var channel8 = await user.Guild.CreateTextChannelAsync("changelogs");
            var channel9 = await user.Guild.CreateTextChannelAsync("login-errors");
            var channel10 = await user.Guild.CreateTextChannelAsync("partners");
            var channel11 = await user.Guild.CreateTextChannelAsync("partners-giveaways");
            var channel12 = await user.Guild.CreateTextChannelAsync("nitro-booster");
            var channel13 = await user.Guild.CreateTextChannelAsync("uniques-place");
            var channel14 = await user.Guild.CreateTextChannelAsync("streamer");
            var channel15 = await user.Guild.CreateTextChannelAsync("spam-channel");
            // create-dm-ticket is the only channel placed under TICKET, whose overwrite denies
            // sendMessages, so @everyone cannot post there.
            var channel36 = await user.Guild.CreateTextChannelAsync("create-dm-ticket");

            //COMMUNITY Channels
            var channel16 = await user.Guild.CreateTextChannelAsync("main-chat");
            // Like every COMMUNITY channel, media is synced to an overwrite that denies attaching
            // files and mentioning everyone for @everyone.
            var channel17 = await user.Guild.CreateTextChannelAsync("media");
            var channel18 = await user.Guild.CreateTextChannelAsync("uniques-logs");
            var channel19 = await user.Guild.CreateTextChannelAsync("globals-logs");
            var channel20 = await user.Guild.CreateTextChannelAsync("bug-report");
            var channel21 = await user.Guild.CreateTextChannelAsync("market");
            var channel22 = await user.Guild.CreateTextChannelAsync("suggestions");
            var channel23 = await user.Guild.CreateTextChannelAsync("guild-recruitment");
            var channel24 = await user.Guild.CreateTextChannelAsync("party-recruitment");

            //LANGUAGES Channels
            var channel25 = await user.Guild.CreateTextChannelAsync("arabic");
            // The eleven language channels, channel25 through channel35, all go under LANGUAGES,
            // whose overwrite denies only mentioning everyone.
            var channel26 = await user.Guild.CreateTextChannelAsync("turkish-sobhet");
            var channel27 = await user.Guild.CreateTextChannelAsync("german");
            var channel28 = await user.Guild.CreateTextChannelAsync("french");
            var channel29 = await user.Guild.CreateTextChannelAsync("brazilian");
            var channel30 = await user.Guild.CreateTextChannelAsync("polish");
            var channel31 = await user.Guild.CreateTextChannelAsync("lithuanian");
            var channel32 = await user.Guild.CreateTextChannelAsync("portuguese");
            var channel33 = await user.Guild.CreateTextChannelAsync("romanian");
            var channel34 = await user.Guild.CreateTextChannelAsync("thebesthungarians");
            var channel35 = await user.Guild.CreateTextChannelAsync("spanish");

            //LOG Channels
            var channel37 = await user.Guild.CreateTextChannelAsync("logs");

            //Guild MASTER Channels
            var channel38 = await user.Guild.CreateTextChannelAsync("crew-chat");

            //WELCOME Channel
            var channel39 = await user.Guild.CreateTextChannelAsync("welcome");

            // Thirty-nine text channels exist at this point. Of the last three, logs and crew-chat
            // are moved into the server-named category (category5) and welcome into LOG
            // (category6).
            alvolix.Colored.WriteConsole("Successfully Created Channels...", "green");
            await Task.Delay(1000);

            //Assign Channel To Categories
            alvolix.Colored.WriteConsole("Assigning Channels To Categories...", "blue");
            // Each ModifyAsync sets the parent by category Id. Mapping: channel1 to channel15 to
            // INFO, channel16 to channel24 to COMMUNITY, channel25 to channel35 to LANGUAGES,
            // channel36 to TICKET, channel37 and channel38 to category5, channel39 to LOG; that is
            // 15+9+11+1+2+1 = 39, so every created text channel gets a parent and every category
            // gets at least one channel.
            await channel1.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel2.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel3.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel4.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel5.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel6.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel7.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel8.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel9.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel10.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel11.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel12.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel13.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel14.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel15.ModifyAsync(prop => prop.CategoryId = category1.Id);
            await channel16.ModifyAsync(prop => prop.CategoryId = category3.Id);
            await channel17.ModifyAsync(prop => prop.CategoryId = category3.Id);
            await channel18.ModifyAsync(prop => prop.CategoryId = category3.Id);
            await channel19.ModifyAsync(prop => prop.CategoryId = category3.Id);
            await channel20.ModifyAsync(prop => prop.CategoryId = category3.Id);
            await channel21.ModifyAsync(prop => prop.CategoryId = category3.Id);
            await channel22.ModifyAsync(prop => prop.CategoryId = category3.Id);
            await channel23.ModifyAsync(prop => prop.CategoryId = category3.Id);
            await channel24.ModifyAsync(prop => prop.CategoryId = category3.Id);
            await channel25.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel26.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel27.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel28.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel29.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel30.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel31.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel32.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel33.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel34.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel35.ModifyAsync(prop => prop.CategoryId = category4.Id);
            await channel36.ModifyAsync(prop => prop.CategoryId = category2.Id);
            await channel37.ModifyAsync(prop => prop.CategoryId = category5.Id);
            await channel38.ModifyAsync(prop => prop.CategoryId = category5.Id);
            // welcome lands in LOG, so after syncing @everyone can view and react there but cannot
            // send.
            await channel39.ModifyAsync(prop => prop.CategoryId = category6.Id);
            alvolix.Colored.WriteConsole("Successfully Assigned Channels To Categories...", "green");
            await Task.Delay(1000);

            //Sync Rolls
            alvolix.Colored.WriteConsole("Synchronizing permissions of channels with categories...", "blue");
            // Syncing must come after the moves above, because it sets each channel's overwrites
            // to those of its current parent category. A channel left out of this list would keep
            // the overwrites it had when created instead of its category's.
            await channel1.SyncPermissionsAsync();
            await channel2.SyncPermissionsAsync();
            await channel3.SyncPermissionsAsync();
            await channel4.SyncPermissionsAsync();
            await channel5.SyncPermissionsAsync();
            await channel6.SyncPermissionsAsync();
            await channel7.SyncPermissionsAsync();
            await channel8.SyncPermissionsAsync();
            await channel9.SyncPermissionsAsync();
            await channel10.SyncPermissionsAsync();
            await channel11.SyncPermissionsAsync();
            await channel12.SyncPermissionsAsync();
            await channel13.SyncPermissionsAsync();
            await channel14.SyncPermissionsAsync();
            await channel15.SyncPermissionsAsync();
            await channel16.SyncPermissionsAsync();
            await channel17.SyncPermissionsAsync();
            await channel18.SyncPermissionsAsync();
            await channel19.SyncPermissionsAsync();
            await channel20.SyncPermissionsAsync();
            await channel21.SyncPermissionsAsync();
            await channel22.SyncPermissionsAsync();
            await channel23.SyncPermissionsAsync();
            await channel24.SyncPermissionsAsync();
            await channel25.SyncPermissionsAsync();
            await channel26.SyncPermissionsAsync();
            await channel27.SyncPermissionsAsync();
            await channel28.SyncPermissionsAsync();
            await channel29.SyncPermissionsAsync();
            await channel30.SyncPermissionsAsync();
            await channel31.SyncPermissionsAsync();
            await channel32.SyncPermissionsAsync();
            await channel33.SyncPermissionsAsync();
            await channel34.SyncPermissionsAsync();
            await channel35.SyncPermissionsAsync();
            await channel36.SyncPermissionsAsync();
            await channel37.SyncPermissionsAsync();
            await channel38.SyncPermissionsAsync();
            await channel39.SyncPermissionsAsync();
            alvolix.Colored.WriteConsole("Successfully Synchronized...", "green");

            // The ticket channel is looked up by name only after all channels exist, so a
            // TICKET_SYSTEM_CHANNEL_NAME equal to one of the names created above can be found at
            // this point.
            ulong channelid = alvolix.DiscordAPI.GetChannelIdByName(alvolix.main.TICKET_SYSTEM_CHANNEL_NAME);
            // Posts the reaction prompt into that channel with SERVER_NAME as one of its
            // arguments. Nothing in this method acts on the reaction it asks for.
            alvolix.DiscordAPI.SendEmbedTicket(channelid, "To create a ticket please react with :envelope_with_arrow: \n*you cannot have more than 1 ticket running", alvolix.main.SERVER_NAME, "react to create ticket");


            // Both voice channel requests are started without await, so they can run at the same
            // time, and .Result below waits for each task to get the channel. They are created
            // after the sync phase and given no category, so they receive only the overwrite added
            // below. Their names start at 0 and this method does not change them.
            var online_players = user.Guild.CreateVoiceChannelAsync("Online Players: 0");
            var created_accounts = user.Guild.CreateVoiceChannelAsync("Created Accounts: 0");


            //OnlinePlayers And Created Accounts
            await online_players.Result.AddPermissionOverwriteAsync(user.Guild.EveryoneRole, ticketsystem.GetEveryOnePermissions_allow());
            // Both counters get the same @everyone overwrite from
            // ticketsystem.GetEveryOnePermissions_allow. If a creation task failed, .Result throws
            // an AggregateException wrapping that error.
            await created_accounts.Result.AddPermissionOverwriteAsync(user.Guild.EveryoneRole, ticketsystem.GetEveryOnePermissions_allow());

        }


        //ADMINISTRATORS
        internal static GuildPermissions adminPermissions()
        {
            // In Discord administrator: true grants every permission whatever the other flags say,
            // so the false manageWebhooks and manageEmojisAndStickers values only take effect if
            // administrator is switched off. Administrator holders also bypass every channel
            // overwrite, including the hidden server-named category.
            return new GuildPermissions(
                createInstantInvite: true,
                kickMembers: true,
                banMembers: true,
                administrator: true,
                manageChannels: true,
                manageGuild: true,
                addReactions: true,
                viewAuditLog: true,
                viewGuildInsights: true,
                prioritySpeaker: true,
                stream: true,
                viewChannel: true,
                sendMessages: true,
                sendTTSMessages: true,
                manageMessages: true,
                embedLinks: true,
                attachFiles: true,
                readMessageHistory: true,
                mentionEveryone: true,
                useExternalEmojis: true,
                connect: true,
                speak: true,
                muteMembers: true,
                deafenMembers: true,
                moveMembers: true,
                useVoiceActivation: true,
                changeNickname: true,
                manageNicknames: true,
                manageRoles: true,
                manageWebhooks: false,
                manageEmojisAndStickers: false);
        }

        //MODERATORS
        internal static GuildPermissions modsPermissions()
        {
            // Compared with adminPermissions, moderators lack administrator, manageChannels,
            // manageGuild, deafenMembers, moveMembers and manageRoles, but keep kicking, banning,
            // muting and managing messages and nicknames.
            return new GuildPermissions(
                createInstantInvite: true,
                kickMembers: true,
                banMembers: true,
                administrator: false,
                manageChannels: false,
                manageGuild: false,
                addReactions: true,
                viewAuditLog: true,
                viewGuildInsights: true,
                prioritySpeaker: true,
                stream: true,
                viewChannel: true,
                sendMessages: true,
                sendTTSMessages: true,
                manageMessages: true,
                embedLinks: true,
                attachFiles: true,
                readMessageHistory: true,
                mentionEveryone: true,
                useExternalEmojis: true,
                connect: true,
                speak: true,
                muteMembers: true,
                deafenMembers: false,
                moveMembers: false,
                useVoiceActivation: true,
                changeNickname: true,
                manageNicknames: true,
                manageRoles: false,
                manageWebhooks: false,
                manageEmojisAndStickers: false);
        }

        //SERVER BOOSTERS AND GUILD LEADERS
        internal static GuildPermissions serverboostersPermissions()
        {
            // Shared by Server Boosters, Streamers and Guild Master. Its false flags, such as
            // sendMessages, attachFiles, connect and speak, only withhold those rights from the
            // role; because role permissions add up, a booster whose @everyone role allows
            // sendMessages can still send. The rights this set does add on top of @everyone
            // include manageMessages, mentionEveryone, prioritySpeaker and sendTTSMessages.
            return new GuildPermissions(
                createInstantInvite: true,
                kickMembers: false,
                banMembers: false,
                administrator: false,
                manageChannels: false,
                manageGuild: false,
                addReactions: true,
                viewAuditLog: false,
                viewGuildInsights: false,
                prioritySpeaker: true,
                stream: true,
                viewChannel: true,
                sendMessages: false,
                sendTTSMessages: true,
                manageMessages: true,
                embedLinks: true,
                attachFiles: false,
                readMessageHistory: true,
                mentionEveryone: true,
                useExternalEmojis: true,
                connect: false,
                speak: false,
                muteMembers: false,
                deafenMembers: false,
                moveMembers: false,
                useVoiceActivation: false,
                changeNickname: false,
                manageNicknames: false,
                manageRoles: false,
                manageWebhooks: false,
                manageEmojisAndStickers: false);
        }

        //CATEGORIES ==============================================================================

        //INFO Permissions
        internal static OverwritePermissions InfoPermissions()
        {
            // Read-only area for @everyone: viewing, reacting, external emojis and invites are
            // allowed, sending and managing messages are denied, and each Inherit falls back to
            // the member's role permissions. Because the overwrite is on @everyone, its denies
            // apply to every member unless a role or member overwrite allows the right again,
            // except holders of administrator.
            return new OverwritePermissions(
                createInstantInvite: PermValue.Allow,
                manageChannel: PermValue.Inherit,
                addReactions: PermValue.Allow,
                viewChannel: PermValue.Allow,
                sendMessages: PermValue.Deny,
                sendTTSMessages: PermValue.Inherit,
                manageMessages: PermValue.Deny,
                embedLinks: PermValue.Inherit,
                attachFiles: PermValue.Inherit,
                readMessageHistory: PermValue.Inherit,
                mentionEveryone: PermValue.Inherit,
                useExternalEmojis: PermValue.Allow,
                connect: PermValue.Inherit,
                speak: PermValue.Inherit,
                muteMembers: PermValue.Inherit,
                deafenMembers: PermValue.Inherit,
                moveMembers: PermValue.Inherit,
                useVoiceActivation: PermValue.Inherit,
                manageRoles: PermValue.Inherit,
                manageWebhooks: PermValue.Inherit,
                prioritySpeaker: PermValue.Inherit,
                stream: PermValue.Inherit);
        }

        //TICKET Permissions
        internal static OverwritePermissions TicketPermissions()
        {
            // Only createInstantInvite is allowed and sendMessages denied; viewing and reacting
            // are left as Inherit, so whether members can see or react in create-dm-ticket depends
            // on the @everyone role's guild permissions.
            return new OverwritePermissions(
                createInstantInvite: PermValue.Allow,
                manageChannel: PermValue.Inherit,
                addReactions: PermValue.Inherit,
                viewChannel: PermValue.Inherit,
                sendMessages: PermValue.Deny,
                sendTTSMessages: PermValue.Inherit,
                manageMessages: PermValue.Inherit,
                embedLinks: PermValue.Inherit,
                attachFiles: PermValue.Inherit,
                readMessageHistory: PermValue.Inherit,
                mentionEveryone: PermValue.Inherit,
                useExternalEmojis: PermValue.Inherit,
                connect: PermValue.Inherit,
                speak: PermValue.Inherit,
                muteMembers: PermValue.Inherit,
                deafenMembers: PermValue.Inherit,
                moveMembers: PermValue.Inherit,
                useVoiceActivation: PermValue.Inherit,
                manageRoles: PermValue.Inherit,
                manageWebhooks: PermValue.Inherit,
                prioritySpeaker: PermValue.Inherit,
                stream: PermValue.Inherit);
        }

        //COMMUNITY Permissions
        internal static OverwritePermissions CommunityPermissions()
        {
            // Members keep their role-based chat rights in COMMUNITY channels but cannot attach
            // files or mention everyone there; invites are allowed.
            return new OverwritePermissions(
                createInstantInvite: PermValue.Allow,
                manageChannel: PermValue.Inherit,
                addReactions: PermValue.Inherit,
                viewChannel: PermValue.Inherit,
                sendMessages: PermValue.Inherit,
                sendTTSMessages: PermValue.Inherit,
                manageMessages: PermValue.Inherit,
                embedLinks: PermValue.Inherit,
                attachFiles: PermValue.Deny,
                readMessageHistory: PermValue.Inherit,
                mentionEveryone: PermValue.Deny,
                useExternalEmojis: PermValue.Inherit,
                connect: PermValue.Inherit,
                speak: PermValue.Inherit,
                muteMembers: PermValue.Inherit,
                deafenMembers: PermValue.Inherit,
                moveMembers: PermValue.Inherit,
                useVoiceActivation: PermValue.Inherit,
                manageRoles: PermValue.Inherit,
                manageWebhooks: PermValue.Inherit,
                prioritySpeaker: PermValue.Inherit,
                stream: PermValue.Inherit);
        }

        //LANGUAGES Permissions
        internal static OverwritePermissions LanguagesPermissions()
        {
            // Same as CommunityPermissions except that attachFiles is Inherit, so files may be
            // posted in language channels whenever role permissions allow it.
            return new OverwritePermissions(
                createInstantInvite: PermValue.Allow,
                manageChannel: PermValue.Inherit,
                addReactions: PermValue.Inherit,
                viewChannel: PermValue.Inherit,
                sendMessages: PermValue.Inherit,
                sendTTSMessages: PermValue.Inherit,
                manageMessages: PermValue.Inherit,
                embedLinks: PermValue.Inherit,
                attachFiles: PermValue.Inherit,
                readMessageHistory: PermValue.Inherit,
                mentionEveryone: PermValue.Deny,
                useExternalEmojis: PermValue.Inherit,
                connect: PermValue.Inherit,
                speak: PermValue.Inherit,
                muteMembers: PermValue.Inherit,
                deafenMembers: PermValue.Inherit,
                moveMembers: PermValue.Inherit,
                useVoiceActivation: PermValue.Inherit,
                manageRoles: PermValue.Inherit,
                manageWebhooks: PermValue.Inherit,
                prioritySpeaker: PermValue.Inherit,
                stream: PermValue.Inherit);
        }


        internal static OverwritePermissions ServerStuffPermissions()
        {
            return new OverwritePermissions(
                createInstantInvite: PermValue.Inherit,
                manageChannel: PermValue.Inherit,
                addReactions: PermValue.Inherit,
                viewChannel: PermValue.Deny,
                sendMessages: PermValue.Inherit,
                sendTTSMessages: PermValue.Inherit,
                manageMessages: PermValue.Inherit,
                embedLinks: PermValue.Inherit,
                attachFiles: PermValue.Inherit,
                readMessageHistory: PermValue.Inherit,
                mentionEveryone: PermValue.Inherit,
                useExternalEmojis: PermValue.Inherit,
                connect: PermValue.Inherit,
                speak: PermValue.Inherit,
                muteMembers: PermValue.Inherit,
                deafenMembers: PermValue.Inherit,
                moveMembers: PermValue.Inherit,
                useVoiceActivation: PermValue.Inherit,
                manageRoles: PermValue.Inherit,
                manageWebhooks: PermValue.Inherit,
                prioritySpeaker: PermValue.Inherit,
                stream: PermValue.Inherit);
        }


        internal static OverwritePermissions LogPermissions()
        {
            return new OverwritePermissions(
                createInstantInvite: PermValue.Allow,
                manageChannel: PermValue.Inherit,
                addReactions: PermValue.Allow,
                viewChannel: PermValue.Allow,
                sendMessages: PermValue.Deny,
                sendTTSMessages: PermValue.Inherit,
                manageMessages: PermValue.Deny,
                embedLinks: PermValue.Inherit,
                attachFiles: PermValue.Inherit,
                readMessageHistory: PermValue.Inherit,
                mentionEveryone: PermValue.Inherit,
                useExternalEmojis: PermValue.Inherit,
                connect: PermValue.Inherit,
                speak: PermValue.Inherit,
                muteMembers: PermValue.Inherit,
                deafenMembers: PermValue.Inherit,
                moveMembers: PermValue.Inherit,
                useVoiceActivation: PermValue.Inherit,
                manageRoles: PermValue.Inherit,
                manageWebhooks: PermValue.Inherit,
                prioritySpeaker: PermValue.Inherit,
                stream: PermValue.Inherit);
        }

    }
}
