// Stand-in for Twitch's chat server (irc.chat.twitch.tv): a small IRC server on 127.0.0.1. It
// answers a client's PASS, NICK, CAP REQ, JOIN, PART, PING and QUIT as Twitch does (the welcome
// numerics, CAP * ACK, the JOIN echo and the names list, PONG), relays the chat lines a viewer sends
// through Send to the clients in the channel (with IRCv3 tags for clients that asked for them), and
// records every line the clients sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TwitchChat
{
    public sealed class ChatServer : IDisposable
    {
        const string Host = "tmi.twitch.tv";

        readonly TcpListener listener;
        readonly Thread acceptThread;
        readonly List<Client> clients = new List<Client>();
        readonly List<string> received = new List<string>();
        readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        readonly object gate = new object();
        volatile bool stopped;

        /// <summary>
        /// Starts listening on 127.0.0.1 at the port; 0 takes any free port (see Port).
        /// </summary>
        public ChatServer(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(Accept) { IsBackground = true, Name = "Chat server" };
            acceptThread.Start();
        }

        /// <summary>
        /// The port the server listens on.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// When set, only this password ("oauth:..." as the client sends it) logs in; otherwise any
        /// password in the oauth: form does.
        /// </summary>
        public string AcceptedPassword { get; set; }

        /// <summary>
        /// Every line the clients sent, oldest first.
        /// </summary>
        public string[] Received
        {
            get
            {
                lock (gate)
                {
                    return received.ToArray();
                }
            }
        }

        /// <summary>
        /// Sends a viewer's chat message to every client in the channel (every channel when none is
        /// given). The display name defaults to the login. Answers how many clients got it.
        /// </summary>
        public int Send(string login, string message, string channel = null, string displayName = null)
        {
            login = login.ToLowerInvariant();
            int sent = 0;
            foreach (Client client in Snapshot())
            {
                foreach (string joined in client.Channels())
                {
                    if (channel != null && joined != channel.TrimStart('#').ToLowerInvariant())
                    {
                        continue;
                    }
                    string line = ":" + login + "!" + login + "@" + login + "." + Host + " PRIVMSG #" + joined + " :" + message;
                    if (client.tags)
                    {
                        line = Tags(login, displayName ?? login, joined) + " " + line;
                    }
                    client.Write(line);
                    sent++;
                }
            }
            return sent;
        }

        /// <summary>
        /// Waits until a client has joined the channel; answers whether one did in time.
        /// </summary>
        public bool WaitForJoin(string channel, int timeoutMilliseconds)
        {
            channel = channel.TrimStart('#').ToLowerInvariant();
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!Snapshot().Any(c => c.Channels().Contains(channel)))
            {
                if (DateTime.UtcNow >= end)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
            foreach (Client client in Snapshot())
            {
                client.Close();
            }
        }

        List<Client> Snapshot()
        {
            lock (gate)
            {
                return clients.ToList();
            }
        }

        // Tags as Twitch sends them with a chat message.
        string Tags(string login, string displayName, string channel)
        {
            long sentAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Unlike Twitch, which sends the chatter's own values, color is always #1E90FF and the
            // badges are always empty. The room-id and user-id come from Id, counted up from
            // 100001, and are not Twitch account numbers.
            return "@badge-info=;badges=;client-nonce=;color=#1E90FF;display-name=" + Escape(displayName)
                + ";emotes=;first-msg=0;flags=;id=" + Guid.NewGuid() + ";mod=0;returning-chatter=0;room-id="
                + Id("#" + channel) + ";subscriber=0;tmi-sent-ts=" + sentAt
                + ";turbo=0;user-id=" + Id(login) + ";user-type=";
        }

        // A number for a login or a channel, the same each time it is asked for.
        int Id(string name)
        {
            lock (gate)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = 100001 + ids.Count;
                    ids[name] = id;
                }
                return id;
            }
        }

        static string Escape(string value)
        {
            return value.Replace("\\", "\\\\").Replace(";", "\\:").Replace(" ", "\\s").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        void Accept()
        {
            while (!stopped)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Client client = new Client(tcp);
                lock (gate)
                {
                    clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "Chat client" }.Start();
            }
        }

        void Serve(Client client)
        {
            try
            {
                string line;
                while ((line = client.reader.ReadLine()) != null)
                {
                    lock (gate)
                    {
                        received.Add(line);
                    }
                    if (!Handle(client, line))
                    {
                        break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (gate)
                {
                    clients.Remove(client);
                }
                client.Close();
            }
        }

        // One client line; false ends the connection.
        bool Handle(Client client, string line)
        {
            int space = line.IndexOf(' ');
            string command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
            string argument = space < 0 ? "" : line.Substring(space + 1);

            switch (command)
            {
                case "PASS":
                    client.password = argument;
                    return true;

                case "NICK":
                    client.nick = argument.Trim().ToLowerInvariant();
                    if (client.password == null || !client.password.StartsWith("oauth:"))
                    {
                        client.Write(":" + Host + " NOTICE * :Improperly formatted auth");
                        return false;
                    }
                    // Twitch checks the OAuth token itself; here any password that starts with
                    // oauth: logs in unless AcceptedPassword is set, and then only an exact match
                    // passes.
                    if (AcceptedPassword != null && client.password != AcceptedPassword)
                    {
                        client.Write(":" + Host + " NOTICE * :Login authentication failed");
                        return false;
                    }
                    client.loggedIn = true;
                    string nick = client.nick;
                    // The welcome numerics and the message of the day.
                    client.Write(":" + Host + " 001 " + nick + " :Welcome");
                    client.Write(":" + Host + " 002 " + nick + " :Your host is " + Host);
                    client.Write(":" + Host + " 003 " + nick + " :This server is a stand-in");
                    client.Write(":" + Host + " 004 " + nick + " :-");
                    client.Write(":" + Host + " 375 " + nick + " :-");
                    client.Write(":" + Host + " 372 " + nick + " :Chat for the game's tests");
                    // Twitch follows the 376 line with GLOBALUSERSTATE when twitch.tv/commands was
                    // requested; this stub sends nothing after 376.
                    client.Write(":" + Host + " 376 " + nick + " :>");
                    return true;

                case "CAP":
                    // "CAP REQ :twitch.tv/tags twitch.tv/commands"
                    int colon = argument.IndexOf(':');
                    string capabilities = colon < 0 ? "" : argument.Substring(colon + 1);
                    if (argument.StartsWith("REQ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (capabilities.Split(' ').Contains("twitch.tv/tags"))
                        {
                            client.tags = true;
                        }
                        // Twitch answers a capability it does not support with CAP * NAK; this
                        // stub acknowledges whatever list was requested, and only twitch.tv/tags
                        // changes anything.
                        client.Write(":" + Host + " CAP * ACK :" + capabilities);
                    }
                    return true;

                case "JOIN":
                    if (!client.loggedIn)
                    {
                        return true;
                    }
                    foreach (string name in argument.Split(','))
                    {
                        string channel = name.Trim().TrimStart('#').ToLowerInvariant();
                        if (channel.Length == 0)
                        {
                            continue;
                        }
                        client.Join(channel);
                        string user = client.nick;
                        client.Write(":" + user + "!" + user + "@" + user + "." + Host + " JOIN #" + channel);
                        client.Write(":" + user + "." + Host + " 353 " + user + " = #" + channel + " :" + user);
                        // With twitch.tv/commands requested, Twitch also sends USERSTATE and
                        // ROOMSTATE after joining a channel; this stub sends only the JOIN echo
                        // and the names list.
                        client.Write(":" + user + "." + Host + " 366 " + user + " #" + channel + " :End of /NAMES list");
                    }
                    return true;

                case "PART":
                    foreach (string name in argument.Split(','))
                    {
                        string channel = name.Trim().TrimStart('#').ToLowerInvariant();
                        if (client.Part(channel))
                        {
                            string user = client.nick;
                            client.Write(":" + user + "!" + user + "@" + user + "." + Host + " PART #" + channel);
                        }
                    }
                    return true;

                case "PING":
                    client.Write(":" + Host + " PONG " + Host + " :" + argument.TrimStart(':'));
                    return true;

                case "QUIT":
                    return false;

                // Twitch passes a client's PRIVMSG on to the others in the channel; here no other
                // client receives it, so chat arrives only through Send.
                default:
                    // PONG, PRIVMSG and anything else are only recorded.
                    return true;
            }
        }

        sealed class Client
        {
            readonly TcpClient tcp;
            readonly NetworkStream stream;
            readonly HashSet<string> channels = new HashSet<string>();
            readonly object writeGate = new object();

            public readonly StreamReader reader;
            public string password;
            public string nick = "";
            public bool loggedIn;
            public volatile bool tags;

            public Client(TcpClient tcp)
            {
                this.tcp = tcp;
                stream = tcp.GetStream();
                reader = new StreamReader(stream, new UTF8Encoding(false));
            }

            public string[] Channels()
            {
                lock (channels)
                {
                    return channels.ToArray();
                }
            }

            public void Join(string channel)
            {
                lock (channels)
                {
                    channels.Add(channel);
                }
            }

            public bool Part(string channel)
            {
                lock (channels)
                {
                    return channels.Remove(channel);
                }
            }

            public void Write(string line)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
                lock (writeGate)
                {
                    try
                    {
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                    }
                    catch (IOException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }

            public void Close()
            {
                tcp.Close();
            }
        }
    }
}
