/*
 * Starts the console program: it prints a banner, runs the setup calls on basic in a fixed order,
 * starts the Discord side through DiscordAPI, then keeps the process alive by waiting for console
 * input. The class also holds the public static settings fields, which any other class can read or
 * assign; nothing in this class sets them.
 */
using Discord;
using Discord.Commands;
using Discord.WebSocket;
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace alvolix
{
    class main
    {
        /// <summary>
        /// Every setting is held as a string, including the on/off flags and the numeric giveaway
        /// values, so readers must parse them. Until a setting is assigned, it holds an empty
        /// string rather than null.
        /// </summary>
        public static string MSSQL_NAME = string.Empty;
        public static string MSSQL_USER = string.Empty;
        public static string MSSQL_PW = string.Empty;
        public static string MSSQL_LOG_DB = string.Empty;
        public static string MSSQL_SHARD_DB = string.Empty;
        public static string DISCORD_TOKEN = string.Empty;
        public static string DISCORD_API_URL = string.Empty;
        public static string SERVER_NAME = string.Empty;
        public static string GAME_LOGO_DIRECTLINK = string.Empty;
        public static string IMAGE_LINKS = string.Empty;
        public static string SEND_WELCOME_MESSAGE_PRIVATE = string.Empty;
        public static string SEND_WELCOME_MESSAGE_CHANNEL = string.Empty;
        public static string WELCOME_MESSAGE_CHANNEL_NAME = string.Empty;
        public static string DELETE_MESSAGE_BADWORDS = string.Empty;
        public static string DELETE_MESSAGE_LINKS = string.Empty;
        public static string COMMANDS_COMMAND = string.Empty;
        public static string CHARINFOR_COMMAND = string.Empty;
        public static string LINKS_COMMAND = string.Empty;
        public static string FACEBOOK_LINK = string.Empty;
        public static string ELITEPVPERS_LINK = string.Empty;
        public static string DISCORD_LINK = string.Empty;
        public static string WEBSITE_LINK = string.Empty;
        public static string MEGA_DOWNLOAD_LINK = string.Empty;
        public static string GOOGLEDRIVE_DOWNLOAD_LINK = string.Empty;
        public static string FILESFM_DOWNLOAD_LINK = string.Empty;
        public static string AVATAR_COMMAND = string.Empty;
        public static string ALLOW_BOT_REACTION_SUGGESTION = string.Empty;
        public static string SUGGESTION_CHANNEL_NAME = string.Empty;
        public static string ALLOW_TICKET_SYSTEM = string.Empty;
        public static string TICKET_SYSTEM_CHANNEL_NAME = string.Empty;
        public static string ALLOW_CUSTOM_GIVEAWAY = string.Empty;
        public static string ALLOW_SCHEDULED_GIVEAWAY = string.Empty;
        public static string SCHEDULED_GIVEAWAY_NUMBER_WINNERS = string.Empty;
        public static string SCHEDULED_GIVEAWAY_REWARD_TYPE = string.Empty;
        public static string SCHEDULED_GIVEAWAY_REWARD_AMOUNT = string.Empty;
        public static string SCHEDULED_GIVEAWAY_STARTTIME = string.Empty;
        public static string SCHEDULED_GIVEAWAY_RUNTIME = string.Empty;
        public static string ALLOW_FORWARDING_WINNERS = string.Empty;
        public static string FORWARDING_USERNAME = string.Empty;
        public static string ALLOW_LIVE_STREAMERS = string.Empty;
        public static string LIVE_STREAMERS_CHANNEL = string.Empty;
        public static string LIVE_STREAMER_ROLE = string.Empty;
        public static string SHOW_ONLINE_PLAYERS = string.Empty;
        public static string SHOW_TOTAL_ACCOUNTS_CREATED = string.Empty;
        static void Main()
        {
            var logo_msg = @"
+--------------------------------------+
|                                      |
|       SILKROAD  DISCORD  MANAGER     |
|                                      |
+--------------------------------------+
 
                                                                 ";
            // The console color is reset right after the banner, so later output uses the default
            // color again.
            System.Console.ForegroundColor = System.ConsoleColor.Red;
            System.Console.WriteLine(logo_msg);
            System.Console.ResetColor();

            System.Console.Title = "Silkroad Discord Manager v1.4";
            // Settings are read before the connection string is set, and both run before the
            // database step.
            basic.READ_SETTINGS();
            basic.SetConnectionString();
            Colored.WriteConsole("(NOTIFY): Trying to connect to the database.", "blue");
            // Wait blocks until the database task finishes. If that task faults, the exception is
            // rethrown here inside an AggregateException and ends Main before the timers or
            // DiscordAPI start.
            basic.INITIALIZE_DATABASE().Wait();
            basic.TIMERS_INIT();

            // Runs last, after the database step and the timers.
            DiscordAPI.Initialize();

            // Blocks the main thread on console input. System.Timers callbacks run on pool
            // threads, so without this wait Main would return and the process would exit; pressing
            // Enter ends the program.
            Console.ReadLine();
        }
    }
}
