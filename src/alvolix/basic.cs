using System;
using System.Net.NetworkInformation;
using System.IO;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Data;
using System.Timers;
using Discord;
using Discord.WebSocket;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;
namespace alvolix
{
    /// <summary>
    /// Process-wide static helpers for the bot: settings loading, SQL access against the log
    /// database, table bootstrap, and the three polling timers. The class is static, which is what
    /// lets TextAfter be an extension method.
    /// </summary>
    public static class basic
    {
        /// <summary>
        /// The three timers are replaced, not reused, by TIMERS_INIT; each handler stops its own
        /// timer on entry and restarts it on exit.
        /// </summary>
        public static Timer AutoFetch_Timer;
        public static Timer Giveaway_Timer;
        public static Timer UPDATE_ONLINE;
        /// <summary>
        /// Built by SetConnectionString and shared by every query helper below; it stays null until
        /// that method runs.
        /// </summary>
        public static string connectionstring;

        /// <summary>
        /// Holds every line of settings.ini after READ_SETTINGS, including lines that belong to no
        /// section.
        /// </summary>
        public static string[] read;
        /// <summary>
        /// Sections are matched by exact header text, and their values by fixed line offset after
        /// the header, so key names are ignored and the key order in the file must match the order
        /// below. A header too close to the end of the file makes read[i + n] throw
        /// IndexOutOfRangeException, and a value line with no '=' makes str[1] throw. The result is
        /// true in both branches.
        /// </summary>
        public static bool READ_SETTINGS()
        {
            if (File.Exists("settings.ini") == true)
            {
                read = File.ReadAllLines("settings.ini");
                int i;
                for (i = 0; i <= read.Length - 1; i++)
                {
                    if (read[i] == "[MSSQL INFORMATION]")
                    {
                        // The limit of 2 splits only at the first '=', so a value may itself
                        // contain '=': "Password=a=b" yields "a=b".
                        string[] str = read[i + 1].Split('=', 2);
                        main.MSSQL_NAME = str[1];
                        str = read[i + 2].Split('=', 2);
                        main.MSSQL_USER = str[1];
                        str = read[i + 3].Split('=', 2);
                        main.MSSQL_PW = str[1];
                        str = read[i + 4].Split('=', 2);
                        main.MSSQL_SHARD_DB = str[1];
                        str = read[i + 5].Split('=', 2);
                        main.MSSQL_LOG_DB = str[1];

                    }
                    if (read[i] == "[DISCORD INFORMATION]")
                    {
                        string[] str = read[i + 1].Split('=', 2);
                        main.DISCORD_TOKEN = str[1];
                        str = read[i + 2].Split('=', 2);
                        main.DISCORD_API_URL = str[1];
                    }
                    if (read[i] == "[SERVER INFORMATION]")
                    {
                        string[] str = read[i + 1].Split('=', 2);
                        main.SERVER_NAME = str[1];
                        str = read[i + 2].Split('=', 2);
                        main.GAME_LOGO_DIRECTLINK = str[1];
                        str = read[i + 3].Split('=', 2);
                        main.IMAGE_LINKS = str[1];
                    }
                    if (read[i] == "[DISCORD SETTINGS]")
                    {
                        string[] str = read[i + 1].Split('=', 2);
                        main.SEND_WELCOME_MESSAGE_PRIVATE = str[1];
                        str = read[i + 2].Split('=', 2);
                        main.SEND_WELCOME_MESSAGE_CHANNEL = str[1];
                        str = read[i + 3].Split('=', 2);
                        main.WELCOME_MESSAGE_CHANNEL_NAME = str[1];
                        str = read[i + 4].Split('=', 2);
                        main.DELETE_MESSAGE_BADWORDS = str[1];
                        str = read[i + 5].Split('=', 2);
                        main.DELETE_MESSAGE_LINKS = str[1];
                        str = read[i + 6].Split('=', 2);
                        main.COMMANDS_COMMAND = str[1];
                        str = read[i + 7].Split('=', 2);
                        main.CHARINFOR_COMMAND = str[1];
                        str = read[i + 8].Split('=', 2);
                        main.LINKS_COMMAND = str[1];
                        str = read[i + 9].Split('=', 2);
                        main.FACEBOOK_LINK = str[1];
                        str = read[i + 10].Split('=', 2);
                        main.DISCORD_LINK = str[1];
                        str = read[i + 11].Split('=', 2);
                        main.WEBSITE_LINK = str[1];
                        str = read[i + 12].Split('=', 2);
                        main.ELITEPVPERS_LINK = str[1];
                        str = read[i + 13].Split('=', 2);
                        main.MEGA_DOWNLOAD_LINK = str[1];
                        str = read[i + 14].Split('=', 2);
                        main.GOOGLEDRIVE_DOWNLOAD_LINK = str[1];
                        str = read[i + 15].Split('=', 2);
                        main.FILESFM_DOWNLOAD_LINK = str[1];
                        str = read[i + 16].Split('=', 2);
                        main.AVATAR_COMMAND = str[1];
                        str = read[i + 17].Split('=', 2);
                        main.FORWARDING_USERNAME = str[1];

                    }
                    if (read[i] == "[SUGGESTION REACTION]")
                    {
                        string[] str = read[i + 1].Split('=', 2);
                        main.ALLOW_BOT_REACTION_SUGGESTION = str[1];
                        str = read[i + 2].Split('=', 2);
                        main.SUGGESTION_CHANNEL_NAME = str[1];
                    }
                    if (read[i] == "[TICKET SYSTEM]")
                    {
                        string[] str = read[i + 1].Split('=', 2);
                        main.ALLOW_TICKET_SYSTEM = str[1];
                        str = read[i + 2].Split('=', 2);
                        main.TICKET_SYSTEM_CHANNEL_NAME = str[1];

                    }
                    if (read[i] == "[GIVEAWAY SYSTEM]")
                    {
                        string[] str = read[i + 1].Split('=', 2);
                        main.ALLOW_CUSTOM_GIVEAWAY = str[1];
                        str = read[i + 2].Split('=', 2);
                        main.ALLOW_SCHEDULED_GIVEAWAY = str[1];
                        str = read[i + 3].Split('=', 2);
                        main.SCHEDULED_GIVEAWAY_NUMBER_WINNERS = str[1];
                        str = read[i + 4].Split('=', 2);
                        main.SCHEDULED_GIVEAWAY_REWARD_TYPE = str[1];
                        str = read[i + 5].Split('=', 2);
                        main.SCHEDULED_GIVEAWAY_REWARD_AMOUNT = str[1];
                        str = read[i + 6].Split('=', 2);
                        main.SCHEDULED_GIVEAWAY_STARTTIME = str[1];
                        str = read[i + 7].Split('=', 2);
                        main.SCHEDULED_GIVEAWAY_RUNTIME = str[1];
                        str = read[i + 8].Split('=', 2);

                    }
                    if (read[i] == "[LIVE STREAMERS]")
                    {
                        string[] str = read[i + 1].Split('=', 2);
                        main.ALLOW_LIVE_STREAMERS = str[1];
                        str = read[i + 2].Split('=', 2);
                        main.LIVE_STREAMERS_CHANNEL = str[1];
                        str = read[i + 3].Split('=', 2);
                        main.LIVE_STREAMER_ROLE = str[1];

                    }
                    if (read[i] == "[ONLINE SETTINGS]")
                    {
                        string[] str = read[i + 1].Split('=', 2);
                        main.SHOW_ONLINE_PLAYERS = str[1];
                        str = read[i + 2].Split('=', 2);
                        main.SHOW_TOTAL_ACCOUNTS_CREATED = str[1];

                    }

                }
            }
            else
            {
                // No settings are assigned on this path, so every main.* field keeps its previous
                // value.
                Colored.WriteConsole(("(ERROR): Settings file not found make sure its exist!"), "red");
            }

            // Reached whether or not the file exists.
            return true;

        }
        /// <summary>
        /// If search is absent, IndexOf returns -1 and the start becomes search.Length - 1:
        /// "abc".TextAfter("x") returns "abc", "abc".TextAfter("xy") returns "bc". An empty search
        /// returns the whole string.
        /// </summary>
        public static string TextAfter(this string value, string search) // Gets everthing after the search and returns it.
        {
            return value.Substring(value.IndexOf(search) + search.Length);
        }
        /// <summary>
        /// Must run after READ_SETTINGS, since it only concatenates the main.* values read there.
        /// The catalog is the log database, so unqualified names resolve there. Pooling lets the
        /// helpers below open a new connection per call cheaply.
        /// </summary>
        public static void SetConnectionString()
        {
           
            connectionstring = @"Data Source=" + main.MSSQL_NAME + "; Initial Catalog=" + main.MSSQL_LOG_DB + "; Integrated Security=false; User ID = " + main.MSSQL_USER + "; Password = " + main.MSSQL_PW + "; Pooling=True";

        }
        /// <summary>
        /// The parameter shadows the static field of the same name, so any string can be tested
        /// before it is stored. Every failure, of any type, is logged and reported as false.
        /// </summary>
        public async static Task<bool> SQL_CONNECTIVITY(string connectionstring)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    await con.OpenAsync();
                    Colored.WriteConsole("Successfully connected to the sql server...!", "green");
                    return true;
                }
            }
            catch
            {
                Colored.WriteConsole("(ERROR): Cannot connect to sql server...!!", "red");
                return false;
            }
        }
        /// <summary>
        /// Returns null on SqlException or NullReferenceException; any other exception reaches the
        /// caller.
        /// </summary>
        public async static Task<DataTable> GetList(string query)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    await con.OpenAsync().ConfigureAwait(false);
                    using (SqlCommand command = new SqlCommand(query, con))
                    {
                        using (SqlDataReader read = await command.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            DataTable dataTable = new DataTable();
                            // Load reads the whole result set, so the table is complete before the
                            // reader and connection are disposed.
                            dataTable.Load(read);
                            return dataTable;

                        }
                    }
                }
            }

            catch (NullReferenceException)
            {
                return null;
            }
            catch (SqlException)
            {

            }
            return null;
        }
        /// <summary>
        /// Expects the query to return at least one row whose first column is an int; COUNT queries
        /// always return exactly one such row. A NULL first value yields 0. A SqlException is
        /// logged and 0 is returned.
        /// </summary>
        public async static Task<int> prod_int(string query)
        {
            int value = 0;
            try
            {
                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    await con.OpenAsync().ConfigureAwait(false);
                    using (SqlCommand command = new SqlCommand(query, con))
                    {
                        using (SqlDataReader read = await command.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            await read.ReadAsync().ConfigureAwait(false);
                            if (!read.IsDBNull(0))
                            {
                                value = read.GetInt32(0);
                            }
                        }
                    }
                }

            }
            catch (NullReferenceException)
            {
                Console.WriteLine($"SQL Error -> Function prod_int({query}), exception catched : Null exception");
                return 0;
            }
            catch (SqlException Ex)
            {
                Console.WriteLine($"SQL Error -> Function GetInt({query}), exception catched : {Ex.ToString()}");
            }

            return value;

        }
        /// <summary>
        /// Failures are logged or swallowed and never rethrown, so a caller cannot tell whether the
        /// statement ran.
        /// </summary>
        public async static Task exec(string query)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    await con.OpenAsync().ConfigureAwait(false);
                    using (SqlCommand command = new SqlCommand(query, con))
                    {
                        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }

            }
            catch (NullReferenceException)
            {
                return;
            }
            catch (SqlException Ex)
            {
                Console.WriteLine($"MSSQL Error -> Function exec({query}), exception catched : {Ex.ToString()}");

            }
        }
        /// <summary>
        /// Expects a first row whose first column is a string type; a NULL value yields "".
        /// </summary>
        public async static Task<string> prod_string(string query)
        {
            string value = "";
            try
            {
                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    await con.OpenAsync().ConfigureAwait(false);
                    using (SqlCommand command = new SqlCommand(query, con))
                    {
                        using (SqlDataReader read = await command.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            await read.ReadAsync().ConfigureAwait(false);
                            if (!read.IsDBNull(0))
                            {
                                value = read.GetString(0);
                            }
                        }
                    }

                }


            }
            catch (NullReferenceException)
            {
                Console.WriteLine($"SQL Error -> Function prod_string({query}), exception catched : Null exception");
                return "";
            }
            catch (SqlException Ex)
            {
                Console.WriteLine($"SQL Error -> Function GetInt({query}), exception catched : {Ex.ToString()}");
            }

            return value;
        }
        /// <summary>
        /// The three-part name makes the check independent of the connection's current catalog, and
        /// type 'U' limits it to user tables. Any error returns false, which makes
        /// INITIALIZE_DATABASE attempt a create; that create then fails and logs if the table does
        /// exist.
        /// </summary>
        public async static Task<bool> TABLE_EXISTENSE(string TN)
        {
            try
            {

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("IF OBJECT_ID (N'" + main.MSSQL_LOG_DB + ".dbo." + TN + "', N'U') IS NOT NULL SELECT 1 AS res ELSE SELECT 0 AS res;", con))
                    {
                        await con.OpenAsync();
                        return Convert.ToInt32(await cmd.ExecuteScalarAsync()) == 1;
                    }
                }
            }
            catch
            {
                Colored.WriteConsole("(ERROR): An error occured while trying to checking the existence of the table..", "red");
                return false;
            }
        }
        /// <summary>
        /// USE switches the batch to the log database before CREATE TABLE. The create is not
        /// idempotent and returns false if the table already exists, so it is only called after
        /// TABLE_EXISTENSE reports it missing. IMG, Descr and Channel_Name are nullable;
        /// FETCH_MESSAGE depends on that.
        /// </summary>
        public async static Task<bool> DISCORDAPI_CREATE()
        {
            try
            {
                string query = ("USE ["+ main.MSSQL_LOG_DB +"] CREATE TABLE [dbo].[_DiscordAPI]([ID] [int] IDENTITY(1,1) NOT NULL,[Message] [varchar](max) NOT NULL,[IMG] [varchar](max),[Descr] [varchar](max),[Channel_Name] [varchar](max),[Mention] [int] NOT NULL,[ISsent] [int] NOT NULL,[Time] [smalldatetime] NOT NULL,CONSTRAINT [PK__AutoFetch] PRIMARY KEY CLUSTERED ([ID] ASC)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, con))
                    {
                        await con.OpenAsync();
                        await cmd.ExecuteNonQueryAsync();
                        return true;
                    }
                }
            }
            catch
            {
                Colored.WriteConsole("(ERROR): Couldnt create the discord api table.", "red");
                return false;
            }
        }
        /// <summary>
        /// TIME_RUNTIME, REWARD_TYPE and REWARD_AMOUNT are nullable here, although FETCH_GIVEAWAY
        /// casts them directly.
        /// </summary>
        public async static Task<bool> DISCORDGIVEAWAY_CREATE()
        {
            try
            {
                string query = ("USE [" + main.MSSQL_LOG_DB + "] CREATE TABLE [dbo].[_DiscordGiveaway]([ID] [int] IDENTITY(1,1) NOT NULL,[NUMBER_WINNERS] [int] NOT NULL,[TIME_RUNTIME] [varchar](max),[REWARD_TYPE] [varchar](max),[REWARD_AMOUNT] [int],[ISsent] [int] NOT NULL,CONSTRAINT [PK__DiscordGiveaway] PRIMARY KEY CLUSTERED ([ID] ASC)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, con))
                    {
                        await con.OpenAsync();
                        await cmd.ExecuteNonQueryAsync();
                        return true;
                    }
                }
            }
            catch
            {
                Colored.WriteConsole("(ERROR): Couldnt create the discord api table.", "red");
                return false;
            }
        }
        public async static Task<bool> DISCORDTICKET_CREATE()
        {
            try
            {
                string query = ("USE [" + main.MSSQL_LOG_DB + "] CREATE TABLE [dbo].[_DiscordTicket]([ID] [int] IDENTITY(1,1) NOT NULL,[USERNAME] [varchar](max),[ISActive] [int] NOT NULL,CONSTRAINT [PK__DiscordTicket] PRIMARY KEY CLUSTERED ([ID] ASC)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, con))
                    {
                        await con.OpenAsync();
                        await cmd.ExecuteNonQueryAsync();
                        return true;
                    }
                }
            }
            catch
            {
                Colored.WriteConsole("(ERROR): Couldnt create the discord api table.", "red");
                return false;
            }
        }
        public async static Task<bool> DISCORDAPI_AUTOREPLY_CREATE()
        {
            try
            {
                string query = ("USE [" + main.MSSQL_LOG_DB + "] CREATE TABLE [dbo].[_DiscordAutoReply]([ID] [int] IDENTITY(1,1) NOT NULL,[Command] [varchar](max) NOT NULL,[IMG] [varchar](max) NOT NULL,[Descr] [varchar](max) NOT NULL ,CONSTRAINT [PK__AutoReply] PRIMARY KEY CLUSTERED ([ID] ASC)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, con))
                    {
                        await con.OpenAsync();
                        await cmd.ExecuteNonQueryAsync();
                        return true;
                    }
                }
            }
            catch
            {
                Colored.WriteConsole("(ERROR): Couldnt create the discord api table.", "red");
                return false;
            }
        }
        public async static Task<bool> DISCORDAPI_POLL_CREATE()
        {
            try
            {
                string query = ("USE [" + main.MSSQL_LOG_DB + "] CREATE TABLE [dbo].[_DiscordPoll]([ID] [int] IDENTITY(1,1) NOT NULL,[Question] [varchar](max) NOT NULL,[Answer1] [varchar](max) NOT NULL,[Answer2] [varchar](max) NOT NULL,[Channel_Name] [varchar](max) NOT NULL ,[Issent] [int] NOT NULL,CONSTRAINT [PK__Poll] PRIMARY KEY CLUSTERED ([ID] ASC)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, con))
                    {
                        await con.OpenAsync();
                        await cmd.ExecuteNonQueryAsync();
                        return true;
                    }
                }
            }
            catch
            {
                Colored.WriteConsole("(ERROR): Couldnt create the discord poll table.", "red");
                return false;
            }
        }
        /// <summary>
        /// Requires SetConnectionString to have run. Stops only when the server is unreachable;
        /// each table is checked and created independently, so one failed create does not block the
        /// rest.
        /// </summary>
        public async static Task INITIALIZE_DATABASE()
        {
            if (!await SQL_CONNECTIVITY(connectionstring))
            {
                Colored.WriteConsole("(ERROR): Communication with the DBMS has failed...", "red");
                return;
            }
            if (!await TABLE_EXISTENSE("_DiscordAPI"))
            {
                Colored.WriteConsole("(NOTIFY): Couldnt find _DiscordAPI table trying to create it....", "blue");
                if (await DISCORDAPI_CREATE() == true)
                    Colored.WriteConsole("Successfully created _DiscordAPI table :)", "green");
            }
            if(!await TABLE_EXISTENSE("_DiscordAutoReply"))
            {
                Colored.WriteConsole("(NOTIFY): Couldnt find _DiscordAutoReply table trying to create it....", "blue");
                if (await DISCORDAPI_AUTOREPLY_CREATE() == true)
                    Colored.WriteConsole("Successfully created _DiscordAutoReply table :)", "green");
            }
            if (!await TABLE_EXISTENSE("_DiscordPoll"))
            {
                Colored.WriteConsole("(NOTIFY): Couldnt find _DiscordPoll table trying to create it....", "blue");
                if (await DISCORDAPI_POLL_CREATE() == true)
                    Colored.WriteConsole("Successfully created _DiscordPoll table :)", "green");
            }
            if (!await TABLE_EXISTENSE("_DiscordGiveaway"))
            {
                Colored.WriteConsole("(NOTIFY): Couldnt find _DiscordGiveaway table trying to create it....", "blue");
                if (await DISCORDGIVEAWAY_CREATE() == true)
                    Colored.WriteConsole("Successfully created _DiscordGiveaway table :)", "green");
            }
            if (!await TABLE_EXISTENSE("_DiscordTicket"))
            {
                Colored.WriteConsole("(NOTIFY): Couldnt find _DiscordTicket table trying to create it....", "blue");
                if (await DISCORDTICKET_CREATE() == true)
                    Colored.WriteConsole("Successfully created _DiscordTicket table :)", "green");
            }

        }
        /// <summary>
        /// Returns the newest unsent _DiscordAPI row by Time. An empty table or any error gives ID
        /// 0 and an empty Message, which AUTO_FETCHING treats as nothing to send.
        /// </summary>
        public async static Task<(int ID, string Message, string IMG, string Descr, string Channel_Name, int Mention, int ISsent)> FETCH_MESSAGE()
        {
            try
            {
                int ID = 0;
                string Message = string.Empty;
                string IMG = string.Empty;
                string Descr = string.Empty;
                string Channel_Name = string.Empty;
                int Mention = 0;
                int ISsent = 0;
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    // TOP (1) means the loop below runs at most once. NOLOCK reads uncommitted
                    // rows, so a row still being inserted can be picked up.
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("Select Top (1) [ID],[Message],[IMG],[Descr],[Channel_Name],[Mention],[ISsent] from " + main.MSSQL_LOG_DB + ".dbo._DiscordAPI with (nolock) where [ISsent] = 0 order by [Time] desc;", con))
                    {
                        await con.OpenAsync();
                        using (System.Data.SqlClient.SqlDataReader reader = await cmd.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                // The four branches cover every NULL combination of the nullable
                                // IMG (2) and Descr (3) columns and map NULL to string.Empty; a
                                // direct (string) cast of DBNull would throw.
                                if(!reader.IsDBNull(2) && !reader.IsDBNull(3))
                                {
                                    ID = (int)reader[0];
                                    Message = (string)reader[1];
                                    IMG = (string)reader[2];
                                    Descr = (string)reader[3];
                                    // Channel_Name is nullable; Convert.ToString turns DBNull into
                                    // "".
                                    Channel_Name = Convert.ToString(reader[4]);
                                    Mention = (int)reader[5];
                                    ISsent = (int)reader[6];
                                }
                                else if(reader.IsDBNull(2) && reader.IsDBNull(3))
                                {
                                    ID = (int)reader[0];
                                    Message = (string)reader[1];
                                    IMG = string.Empty;
                                    Descr = string.Empty;
                                    Channel_Name = Convert.ToString(reader[4]);
                                    Mention = (int)reader[5];
                                    ISsent = (int)reader[6];
                                }
                                else if(reader.IsDBNull(2))
                                {
                                    ID = (int)reader[0];
                                    Message = (string)reader[1];
                                    IMG = string.Empty;
                                    Descr = (string)reader[3];
                                    Channel_Name = Convert.ToString(reader[4]);
                                    Mention = (int)reader[5];
                                    ISsent = (int)reader[6];
                                }
                                else if(reader.IsDBNull(3))
                                {
                                    ID = (int)reader[0];
                                    Message = (string)reader[1];
                                    IMG = (string)reader[2];
                                    Descr = string.Empty;
                                    Channel_Name = Convert.ToString(reader[4]);
                                    Mention = (int)reader[5];
                                    ISsent = (int)reader[6];
                                }
                               
                            }
                            reader.Close();
                        }
                    }
                    return (ID, Message, IMG, Descr, Channel_Name, Mention, ISsent);
                }
            }
            catch
            {
                return (0, string.Empty, string.Empty, string.Empty, string.Empty, 0, 0);
            }
        }
        /// <summary>
        /// Every selected column is NOT NULL in the _DiscordPoll schema, so direct casts are used.
        /// Newest unsent poll by ID. The empty tuple marks no pending poll or an error.
        /// </summary>
        public async static Task<(int id, string Question, string answer1, string answer2, string channel, int Issent)> FETCH_POLLS()
        {
            try
            {
                int id = 0;
                string Question = string.Empty;
                string answer1 = string.Empty;
                string answer2 = string.Empty;
                string channel= string.Empty;
                int Issent = 0;

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("Select Top (1) [ID],[Question],[Answer1],[Answer2],[Channel_Name],[Issent] from " + main.MSSQL_LOG_DB + ".dbo._DiscordPoll with (nolock) where [Issent] = 0 order by [ID] desc;", con))
                    {
                        await con.OpenAsync();
                        using (System.Data.SqlClient.SqlDataReader reader = await cmd.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                id = (int)reader[0];
                                Question = (string)reader[1];
                                answer1 = (string)reader[2];
                                answer2 = (string)reader[3];
                                channel = (string)reader[4];
                                Issent = (int)reader[5];

                            }
                            reader.Close();
                        }
                    }
                    return (id, Question, answer1, answer2, channel, Issent);
                }
            }
            catch
            {
                return (0,string.Empty, string.Empty, string.Empty, string.Empty, 0);
            }
        }
        /// <summary>
        /// Newest unsent giveaway by ID. A NULL in TIME_RUNTIME, REWARD_TYPE or REWARD_AMOUNT makes
        /// its cast throw; the catch returns the empty tuple, so that row is skipped and stays
        /// unsent.
        /// </summary>
        public async static Task<(int id, int NUMBER_WINNERS, string TIME_RUNTIME, string REWARD_TYPE, int REWARD_AMOUNT, int Issent)> FETCH_GIVEAWAY()
        {
            try
            {
                int id = 0;
                int NUMBER_WINNERS = 0;
                string REWARD_TYPE = string.Empty;
                string TIME_RUNTIME= string.Empty;
                int REWARD_AMOUNT = 0;
                int Issent = 0;

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("Select Top (1) [ID],[NUMBER_WINNERS],[TIME_RUNTIME],[REWARD_TYPE],[REWARD_AMOUNT],[Issent] from " + main.MSSQL_LOG_DB + ".dbo._DiscordGiveaway with (nolock) where [Issent] = 0 order by [ID] desc;", con))
                    {
                        await con.OpenAsync();
                        using (System.Data.SqlClient.SqlDataReader reader = await cmd.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                id = (int)reader[0];
                                NUMBER_WINNERS = (int)reader[1];
                                TIME_RUNTIME = (string)reader[2];
                                REWARD_TYPE = (string)reader[3];
                                REWARD_AMOUNT = (int)reader[4];
                                Issent = (int)reader[5];
                            }
                            reader.Close();
                        }
                    }
                    return (id, NUMBER_WINNERS, TIME_RUNTIME, REWARD_TYPE, REWARD_AMOUNT, Issent);
                }
            }
            catch
            {
                return (0, 0, string.Empty, string.Empty, 0, 0);
            }
        }
        /// <summary>
        /// Synchronous and parameterised. A null message is sent as DBNull, and "= NULL" matches no
        /// row, so the result is false. ExecuteScalar gives null with no rows, which
        /// Convert.ToString turns into "". Any error is logged as false.
        /// </summary>
        public static bool Is_COMMAND_EXISTS(string message)
        {
            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT top 1 Command FROM " + main.MSSQL_LOG_DB + ".dbo._DiscordAutoReply where Command = @message order by Command desc; ", con))
                    {
                        cmd.Parameters.AddWithValue("@message", (object)message ?? DBNull.Value);
                        con.Open();
                        string command = Convert.ToString(cmd.ExecuteScalar());
                        return !string.IsNullOrEmpty(command);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"IS_COMMAND_EXISTS returned false and failed: {e}");
                return false;
            }
        }
        /// <summary>
        /// The id is an int, so the interpolated SQL holds only digits. With id 0 no row matches,
        /// because IDENTITY(1,1) starts at 1.
        /// </summary>
        public async static Task Update_Record(int id)
        {
            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand($"Update {main.MSSQL_LOG_DB}.dbo._DiscordAPI set ISsent = 1 where id = {id};", con))
                    {
                        await con.OpenAsync();
                        await cmd.ExecuteNonQueryAsync();

                    }
                }
            }
            catch(Exception EX)
            {
                Colored.WriteConsole($"(ERROR):: DELETE RECORDS returned failed: {EX}", "red");
            }
        }
        public async static Task Update_Poll_Record(int id)
        {
            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand($"Update {main.MSSQL_LOG_DB}.dbo._DiscordPoll set Issent = 1 where id = {id};", con))
                    {
                        await con.OpenAsync();
                        await cmd.ExecuteNonQueryAsync();

                    }
                }
            }
            catch (Exception EX)
            {
                Colored.WriteConsole($"(ERROR):: DELETE RECORDS returned failed: {EX}", "red");
            }
        }
        public async static Task Update_Giveaway_Record(int id)
        {
            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand($"Update {main.MSSQL_LOG_DB}.dbo._DiscordGiveaway set Issent = 1 where id = {id};", con))
                    {
                        await con.OpenAsync();
                        await cmd.ExecuteNonQueryAsync();

                    }
                }
            }
            catch (Exception EX)
            {
                Colored.WriteConsole($"(ERROR):: DELETE RECORDS returned failed: {EX}", "red");
            }
        }
        /// <summary>
        /// Stopping first and restarting last keeps ticks from overlapping while the awaits below
        /// run. Start is only reached when nothing above throws.
        /// </summary>
        private async static void AUTO_FETCHING(object source, ElapsedEventArgs e)
        {
            AutoFetch_Timer.Stop();
            var (ID, Message, IMG, Descr, Channel_Name, Mention, _) = await FETCH_MESSAGE();
            // The row is marked sent before anything is posted, so it is consumed even if posting
            // fails. With no pending row ID is 0 and nothing is updated.
            await Update_Record(ID);
            if(Message != string.Empty)
            {
                ulong channelid = DiscordAPI.GetChannelIdByName(Channel_Name);
                if (Mention == 1)
                    DiscordAPI.SendMessage(channelid, "@everyone");
                if(IMG != string.Empty || Descr != string.Empty)
                {
                    // "/NL" in stored descriptions stands for a line break.
                    Descr = Descr.Replace("/NL", "\n");
                    DiscordAPI.SendEmbed(channelid, (Message), main.SERVER_NAME, Descr, IMG, "", 1);
                }
                else
                {
                    DiscordAPI.SendMessage(channelid, Message);
                }
            }
            // Unlike messages, polls are marked sent only after SendPoll returns.
            var (pollId, Question, answer1, answer2, channel, _) = await FETCH_POLLS();
            if(Question != string.Empty)
            {
                ulong channelid = DiscordAPI.GetChannelIdByName(channel);
                DiscordAPI.SendPoll(channelid, pollId, Question, answer1, answer2);
                await Update_Poll_Record(pollId);
            }
            var (giveawayId, NUMBER_WINNERS, time, REWARD_TYPE, REWARD_AMOUNT, _)  = await FETCH_GIVEAWAY();
            if (REWARD_TYPE != string.Empty)
            {
                Zaldazo.giveaway g = new Zaldazo.giveaway();
                // Awaited in full before the row is marked, so the timer stays stopped for the
                // whole of gAway.
                await g.gAway(time, REWARD_TYPE, NUMBER_WINNERS, REWARD_AMOUNT);
                await Update_Giveaway_Record(giveawayId);
            }
            AutoFetch_Timer.Start();
        }
        /// <summary>
        /// The start time is parsed as today's date, in the format "h:mm tt", for example "8:30
        /// PM". The cast truncates toward zero, so it yields 0 for any difference strictly between
        /// -1 and +1 second. That window is about 2 seconds wide, and a 1000 ms interval lands in
        /// it.
        /// </summary>
        private async static void Giveaway_Fetching(object source, ElapsedEventArgs e)
        {
            Giveaway_Timer.Stop();
            // ParseExact throws if the setting does not match the format, and then Start below is
            // never reached.
            var start = DateTime.ParseExact(main.SCHEDULED_GIVEAWAY_STARTTIME, "h:mm tt", CultureInfo.InvariantCulture);
            var now = DateTime.Now;
            var diff = start.Subtract(now);
            int seconds_left = (int)diff.TotalSeconds;
            // Once the start time has passed, seconds_left is negative until the next day.
            if(seconds_left == 0)
            {
                Zaldazo.giveaway g = new Zaldazo.giveaway();
                await g.gAway(main.SCHEDULED_GIVEAWAY_RUNTIME, main.SCHEDULED_GIVEAWAY_REWARD_TYPE, Int32.Parse(main.SCHEDULED_GIVEAWAY_NUMBER_WINNERS), Int32.Parse(main.SCHEDULED_GIVEAWAY_REWARD_AMOUNT));
            }
      
            Giveaway_Timer.Start();
        }
        private async static void UPDATE_ONLINE_STATUS(object source, ElapsedEventArgs e)
        {
            UPDATE_ONLINE.Stop();
            // Case-insensitive: "True" and "TRUE" also enable it.
            if (main.SHOW_ONLINE_PLAYERS.ToLower() == "true")
            {
                ulong ChannelID = 0;
                // Searches every guild, and the last matching voice channel wins. A ChannelID of 0
                // means none was found.
                foreach (var server in DiscordAPI.Client.Guilds)
                {
                    foreach (var c in server.VoiceChannels)
                        if (c.Name.StartsWith("Players Online") || c.Name.StartsWith("Online Players"))
                            ChannelID = c.Id;
                }
                if (ChannelID != 0)
                {
                    SocketVoiceChannel ONLINE_PLAYERS = DiscordAPI.Client.GetChannel(ChannelID) as SocketVoiceChannel;
                    var count = await prod_int("SELECT COUNT(Status) FROM " + main.MSSQL_LOG_DB + ".dbo._OnlineOffline where Status = 'Online'");
                    // The new name keeps the "Players Online" prefix, so the next tick finds the
                    // same channel again.
                    await ONLINE_PLAYERS.ModifyAsync(prop => prop.Name = $"Players Online: {count}");
                }
            }
            if (main.SHOW_TOTAL_ACCOUNTS_CREATED.ToLower() == "true")
            {
                ulong ChannelID = 0;
                foreach (var server in DiscordAPI.Client.Guilds)
                {
                    foreach (var c in server.VoiceChannels)
                        if (c.Name.StartsWith("Created Accounts"))
                            ChannelID = c.Id;
                }
                if (ChannelID != 0)
                {
                    SocketVoiceChannel Created_Accounts = DiscordAPI.Client.GetChannel(ChannelID) as SocketVoiceChannel;
                    // This count is read from a fully qualified database name, not the log
                    // database.
                    var count = await prod_int("SELECT COUNT(JID) FROM SRO_VT_ACCOUNT.dbo.TB_User");
                    // As above, the "Created Accounts" prefix survives the rename, so the channel
                    // is found again next time.
                    await Created_Accounts.ModifyAsync(prop => prop.Name = $"Created Accounts: {count}");
                }
            }
            UPDATE_ONLINE.Start();
        }
        /// <summary>
        /// Safe to call again: an existing timer is disposed before a new one replaces it, so
        /// handlers from an earlier call do not keep firing alongside the new ones. Intervals: 1000
        /// ms for fetching and the giveaway check, 50000 ms (50 s) for the channel counters.
        /// </summary>
        public static void TIMERS_INIT()
        {
            if (AutoFetch_Timer == null)
            {
                InitializeTimerObject(ref AutoFetch_Timer, 1000, false, AUTO_FETCHING);
            }
            else
            {
                AutoFetch_Timer.Dispose();
                InitializeTimerObject(ref AutoFetch_Timer, 1000, false, AUTO_FETCHING);
            }
            if (Giveaway_Timer == null)
            {
                InitializeTimerObject(ref Giveaway_Timer, 1000, false, Giveaway_Fetching);
            }
            else
            {
                Giveaway_Timer.Dispose();
                InitializeTimerObject(ref Giveaway_Timer, 1000, false, Giveaway_Fetching);
            }
            if (UPDATE_ONLINE == null)
            {
                InitializeTimerObject(ref UPDATE_ONLINE, 50000, false, UPDATE_ONLINE_STATUS);
            }
            else
            {
                UPDATE_ONLINE.Dispose();
                InitializeTimerObject(ref UPDATE_ONLINE, 50000, false, UPDATE_ONLINE_STATUS);
            }
        }
        /// <summary>
        /// ref lets the new Timer replace the caller's static field. OneTime false gives AutoReset
        /// true. Enabled is set before the handler is attached, which is harmless because the first
        /// Elapsed fires only after one full interval.
        /// </summary>
        public static void InitializeTimerObject(ref Timer T, double TickingInterval, bool OneTime, ElapsedEventHandler ElapsedFunc)
        {
            T = new Timer
            {
                Interval = TickingInterval,
                AutoReset = !OneTime,
                Enabled = true
            };
            T.Elapsed += ElapsedFunc;
        }
    }
}
