/*
 * Runs a timed giveaway in the channel named "giveaways". It posts an embed with a trophy
 * reaction, then rewrites the embed once a minute with the time left. When the countdown ends it
 * draws random winners from the users who reacted. The duration string sets both the end timestamp
 * and the minute counter the loop counts down. Winners get a direct message, and the post finally
 * shows either the winner list or a no-winners notice.
 */
using System;
using System.Threading.Tasks;
using Discord;
using Discord.Commands;
using System.Linq;
using Discord.WebSocket;
using Discord.Net;
using System.Collections.Generic;

namespace Zaldazo
{
    public class giveaway : ModuleBase<SocketCommandContext>
    {
        Emoji trophy = new Emoji("🏆");
        Random rand = new Random();

        /// <summary>
        /// Set once from the duration, so each per-minute embed carries the same end timestamp as
        /// the first one.
        /// </summary>
        DateTimeOffset endTime;

        public async Task gAway(String time, String prize, int n_winners, int amount)
        {

            var Embed = new EmbedBuilder();
            Embed.WithColor(255, 0, 0);
            Embed.WithAuthor(String.Format("{0}x will win {1} {2}", n_winners, amount, prize));


            // Drops the unit letter and parses the rest, so "2h" gives 2 and "30m" gives 30. If
            // neither 'h' nor 'm' appears, no description or end time is set, but the loop still
            // counts t minutes.
            int t = int.Parse(time.Remove(time.Length - 1));

            
            Embed.WithFooter("MANAGER BOT | BY ALVOLIX .. Ends at: ");
            if (time.Contains('h'))
            {

                Embed.WithDescription("React with :trophy: to Enter!\nTime remaining:" + (t).ToString() + " hours"+"\nHosted by: "+ alvolix.main.SERVER_NAME);
                endTime = DateTimeOffset.Now.AddHours(t);


                Embed.WithTimestamp(endTime);
                // Turns hours into minutes for the countdown, so "2h" runs 120 one-minute passes.
                t = t * 60;
            }
            if (time.Contains('m'))
            {
                Embed.WithDescription("React with :trophy: to Enter!\nTime remaining:" + (t).ToString() + " minutes"+"\nHosted by: " + alvolix.main.SERVER_NAME);
                endTime = DateTimeOffset.Now.AddMinutes(t);
                Embed.WithTimestamp(endTime);
            }


            ulong channelid = alvolix.DiscordAPI.GetChannelIdByName("giveaways");

               


            var chnl = alvolix.DiscordAPI.Client.GetChannel(channelid) as IMessageChannel;
            var message = await chnl.SendMessageAsync("@everyone \n:game_die: **GIVEAWAY**  :game_die:", false, Embed.Build());

            await message.AddReactionAsync(trophy);

            // Each pass waits a minute before decrementing, so the draw happens about t minutes
            // after posting and the first edit comes a minute in.
            while (t > 0)
            {
                await Task.Delay(60000);
                t--;
                var Embed2 = new EmbedBuilder();
                Embed2.WithColor(255, 0, 0);
                Embed2.WithAuthor(String.Format("{0}x will win {1} {2}", n_winners, amount, prize));


                Embed2.WithTimestamp(endTime);
                Embed2.WithFooter("MANAGER BOT | BY ALVOLIX ..Ends at: ");
                if (t >= 60)
                {
                    // For example, t = 95 shows "1 hours 35 minutes".
                    int time_hours = t / 60;

                    int time_minutes = t % 60;
                    Embed2.WithDescription("React with :trophy: to Enter!\nTime remaining:" + (time_hours).ToString() + " hours " + (time_minutes).ToString() +" minutes"+ "\nHosted by: " + alvolix.main.SERVER_NAME);
                }
                if (t < 60)
                {
                    int time_minutes = t;
                    Embed2.WithDescription("React with :trophy: to Enter!\nTime remaining:" + (time_minutes).ToString() + " minutes "+ "\nHosted by: " + alvolix.main.SERVER_NAME);

                }

                await message.ModifyAsync(m => m.Embed = Embed2.Build());
            }
            // Takes away the bot's own trophy reaction before entrants are read, so the bot, as
            // author of the post, is not drawn.
            await message.RemoveReactionAsync(trophy, message.Author);
            var Embed3 = new EmbedBuilder();

            Embed3.WithColor(255, 0, 0);
            Embed3.WithCurrentTimestamp();

            var entrants = await message.GetReactionUsersAsync(trophy, int.MaxValue).FlattenAsync();
            List<IUser> candidates = entrants.ToList();
            if (entrants.Count() > 0)
            {
                for (int i = 0; i < n_winners; i++)
                {
                    if (entrants.Count() - i > 0)
                    {
                        // entrants.Count() - i matches candidates.Count while each earlier pass
                        // removed one. With 3 entrants and 5 winners requested, passes 3 and 4 are
                        // skipped, so at most 3 winners are named.
                        int x = rand.Next(entrants.Count() - i);
                        if (candidates.ElementAt(x) != null)
                        {
                            var winner = candidates.ElementAt(x);
                            try
                            {
                                // A failed direct message is swallowed so the remaining winners
                                // are still drawn.
                                await winner.SendMessageAsync("Congratulations! you have won giveaway please send me your charname to receive your reward.");
                            }
                            catch (HttpException)
                            {
                            }
                            // Removing the winner keeps the same user from being picked twice.
                            candidates.RemoveAt(x);
                            Embed3.AddField(String.Format("Winner #{0}", i + 1), winner.Mention);
                        }
                    }
                }
                await message.ModifyAsync(m => m.Embed = Embed3.Build());
                // Adds the trophy back after the final embed replaces the countdown.
                await message.AddReactionAsync(trophy);
            }
            else
            {
                var Embed4 = new EmbedBuilder();

                Embed4.WithColor(255, 0, 0);
                Embed4.WithCurrentTimestamp();
                Embed4.WithDescription("Event ended without winners!");
                Embed4.WithFooter("MANAGER BOT | BY ALVOLIX");
                await message.ModifyAsync(m => m.Embed = Embed4.Build());
                await message.AddReactionAsync(trophy);
            }
        }
    }
}
