using System.Collections.Generic;
using System.Threading.Tasks;
using Discord;
using Discord.WebSocket;

namespace Zaldazo
{
    public class ticketsystem
    {
        /// <summary>
        /// Shared by every instance and kept only in memory, so it is empty after a restart. Keyed
        /// by username, not user id.
        /// </summary>
        public static List<string> ActiveTickets = new List<string>();

        public async Task OpenTicket(SocketGuildUser user, string channelName)
        {
            // Allows one open ticket per username; a second request returns before any channel is
            // made.
            if (ActiveTickets.Contains(user.Username))
                return;
            ActiveTickets.Add(user.Username);

            ulong channelid = alvolix.DiscordAPI.GetChannelIdByName(alvolix.main.TICKET_SYSTEM_CHANNEL_NAME);
            // If the prompt channel is not found, category is null and the ticket channel lands at
            // the guild root.
            var category = (alvolix.DiscordAPI.Client.GetChannel(channelid) as SocketTextChannel)?.CategoryId;
            var channel = await user.Guild.CreateTextChannelAsync(channelName, prop =>
            {
                prop.CategoryId = category;
                // Hidden from @everyone and opened only to the requester.
                prop.PermissionOverwrites = new List<Overwrite>
                {
                    new Overwrite(user.Guild.EveryoneRole.Id, PermissionTarget.Role, new OverwritePermissions(viewChannel: PermValue.Deny)),
                    new Overwrite(user.Id, PermissionTarget.User, new OverwritePermissions(viewChannel: PermValue.Allow, sendMessages: PermValue.Allow, readMessageHistory: PermValue.Allow, addReactions: PermValue.Allow))
                };
            });

            var message = await channel.SendMessageAsync("Welcome " + user.Mention + ", please describe your problem.\nReact with :lock: to close this ticket.");
            await message.AddReactionAsync(new Emoji("🔒"));
        }

        /// <summary>
        /// Used on the stats voice channels: visible, but no connecting.
        /// </summary>
        public static OverwritePermissions GetEveryOnePermissions_allow()
        {
            return new OverwritePermissions(viewChannel: PermValue.Allow, connect: PermValue.Deny);
        }
    }
}
