using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using SlimUI.ModernMenu;

/// <summary>
/// Twitch chat client on the object named "TwitchIRC". While Twitch is on in the settings and the
/// oauth, nick and channel are filled in, it logs in to the chat server and joins the channel. A
/// background thread reads the lines, answers PING and turns each viewer message into a Chatter,
/// which MainThread hands to newChatMessageEvent on the main thread. A dropped connection is tried
/// again every retryDelay seconds; turning Twitch off closes it.
/// </summary>
public class TwitchIRC : MonoBehaviour
{
    [Serializable]
    public class MsgEvent : UnityEvent<Chatter> { }

    [Header("Chat server")]
    public string server = "irc.chat.twitch.tv";
    public int port = 6667;
    public float retryDelay = 10f;
    /// <summary>
    /// Logs every line sent and received, except the PASS line with the oauth token.
    /// </summary>
    public bool debugIRC;

    /// <summary>
    /// True once the server has accepted the login, until the connection ends.
    /// </summary>
    public bool connected;
    public MsgEvent newChatMessageEvent = new MsgEvent();

    TcpClient client;
    Thread thread;
    MainThread mainThread;
    // Each connection gets a new number; the thread of an older one stops and its queued work is
    // dropped.
    volatile int session;
    float nextTryTime;
    // Credentials the server refused are not tried again until they change.
    string refusedLogin;

    private void Update()
    {
        if (thread != null && !thread.IsAlive)
        {
            thread = null;
        }

        if (UISettingsManager.twitchActive)
        {
            if (thread == null && Time.unscaledTime >= nextTryTime && HasCredentials() && LoginKey() != refusedLogin)
            {
                nextTryTime = Time.unscaledTime + retryDelay;
                Connect();
            }
        }
        else if (thread != null || connected)
        {
            Disconnect();
        }
    }

    private void OnDisable()
    {
        Disconnect();
    }

    bool HasCredentials()
    {
        return !string.IsNullOrEmpty(UISettingsManager.oauth) && !string.IsNullOrEmpty(UISettingsManager.nick) && !string.IsNullOrEmpty(UISettingsManager.channel);
    }

    string LoginKey()
    {
        return UISettingsManager.oauth + " " + UISettingsManager.nick + " " + UISettingsManager.channel;
    }

    void Connect()
    {
        // Received messages reach the main thread through MainThread; one is added here when the
        // scene has none.
        mainThread = MainThread.Instance;
        if (!mainThread)
        {
            mainThread = gameObject.AddComponent<MainThread>();
        }

        int id = ++session;
        string oauth = UISettingsManager.oauth.Trim();
        // Twitch wants the token as "oauth:..." and the nick and channel in lower case.
        string pass = oauth.StartsWith("oauth:") ? oauth : "oauth:" + oauth;
        string nick = UISettingsManager.nick.Trim().ToLower();
        string channel = UISettingsManager.channel.Trim().TrimStart('#').ToLower();
        string loginKey = LoginKey();
        string host = server;
        int hostPort = port;
        bool debug = debugIRC;

        client = new TcpClient();
        TcpClient tcp = client;
        thread = new Thread(() => Run(id, tcp, host, hostPort, pass, nick, channel, loginKey, debug));
        thread.IsBackground = true;
        thread.Start();
    }

    void Disconnect()
    {
        session++;
        connected = false;
        if (client != null)
        {
            client.Close();
            client = null;
        }
        thread = null;
    }

    /// <summary>
    /// Runs on the reader thread: connects, logs in, joins and reads until the server closes the
    /// connection or a newer session takes over.
    /// </summary>
    void Run(int id, TcpClient tcp, string host, int hostPort, string pass, string nick, string channel, string loginKey, bool debug)
    {
        try
        {
            tcp.Connect(host, hostPort);
            NetworkStream stream = tcp.GetStream();
            stream.WriteLine("PASS " + pass);
            stream.WriteLine("NICK " + nick, debug);
            // The tags carry the display name, colour, badges and emotes of each message.
            stream.WriteLine("CAP REQ :twitch.tv/tags", debug);
            stream.WriteLine("JOIN #" + channel, debug);

            StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
            string line;
            while (id == session && (line = reader.ReadLine()) != null)
            {
                if (debug)
                {
                    string received = line;
                    Post(id, () => Debug.Log("[IRC INPUT] " + received));
                }
                if (line.StartsWith("PING"))
                {
                    stream.WriteLine("PONG" + line.Substring(4), debug);
                }
                else if (!HandleLine(id, line, loginKey))
                {
                    break;
                }
            }
        }
        catch (Exception e)
        {
            // Closing the client from Disconnect ends a read the same way; only a live session
            // reports it.
            if (id == session)
            {
                string error = e.Message;
                Post(id, () => Debug.LogWarning("Twitch chat connection lost: " + error));
            }
        }
        finally
        {
            tcp.Close();
            Post(id, () => connected = false);
        }
    }

    /// <summary>
    /// Reads one server line. Returns false when the connection should end: a refused login, or
    /// the server asking the client to reconnect.
    /// </summary>
    bool HandleLine(int id, string line, string loginKey)
    {
        string tagPart = "";
        string rest = line;
        if (rest.StartsWith("@"))
        {
            int space = rest.IndexOf(' ');
            if (space < 0) return true;
            tagPart = rest.Substring(1, space - 1);
            rest = rest.Substring(space + 1);
        }
        string prefix = "";
        if (rest.StartsWith(":"))
        {
            int space = rest.IndexOf(' ');
            if (space < 0) return true;
            prefix = rest.Substring(1, space - 1);
            rest = rest.Substring(space + 1);
        }
        string trailing = null;
        int colon = rest.IndexOf(" :");
        if (colon >= 0)
        {
            trailing = rest.Substring(colon + 2);
            rest = rest.Substring(0, colon);
        }
        string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;

        switch (parts[0])
        {
            case "001":
                // The welcome line: the login was accepted.
                Post(id, () => connected = true);
                break;
            case "NOTICE":
                if (trailing != null && (trailing.Contains("Login authentication failed") || trailing.Contains("Improperly formatted auth")))
                {
                    Post(id, () =>
                    {
                        refusedLogin = loginKey;
                        Debug.LogWarning("Twitch chat refused the login: " + trailing);
                    });
                    return false;
                }
                break;
            case "RECONNECT":
                return false;
            case "PRIVMSG":
                if (parts.Length > 1 && trailing != null)
                {
                    int bang = prefix.IndexOf('!');
                    IRCPrivmsg privmsg = new IRCPrivmsg(bang >= 0 ? prefix.Substring(0, bang) : prefix, parts[1].TrimStart('#'), trailing);
                    Chatter chatter = new Chatter();
                    chatter.login = privmsg.login;
                    chatter.channel = privmsg.channel;
                    chatter.message = privmsg.message;
                    chatter.tags = ParseTags(tagPart, privmsg.login);
                    Post(id, () => newChatMessageEvent.Invoke(chatter));
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Queues work for the main thread; it is skipped there if the session has ended by then.
    /// </summary>
    void Post(int id, Action action)
    {
        mainThread.Enqueue(() =>
        {
            if (id == session)
            {
                action();
            }
        });
    }

    /// <summary>
    /// Reads the IRCv3 tags of a message, for example
    /// "badges=subscriber/12;color=#1E90FF;display-name=Viewer;emotes=25:0-4;room-id=1;user-id=2".
    /// Tags that are missing keep the IRCTags defaults; a missing display name becomes the login.
    /// </summary>
    static IRCTags ParseTags(string tagPart, string login)
    {
        IRCTags tags = new IRCTags();
        foreach (string pair in tagPart.Split(';'))
        {
            int eq = pair.IndexOf('=');
            if (eq < 0) continue;
            string value = Unescape(pair.Substring(eq + 1));
            switch (pair.Substring(0, eq))
            {
                case "bits":
                    int.TryParse(value, out tags.bits);
                    break;
                case "color":
                    if (value.Length > 0) tags.colorHex = value;
                    break;
                case "display-name":
                    tags.displayName = value;
                    break;
                case "room-id":
                    tags.channelId = value;
                    break;
                case "user-id":
                    tags.userId = value;
                    break;
                case "badges":
                    tags.badges = ParseBadges(value);
                    break;
                case "emotes":
                    tags.emotes = ParseEmotes(value);
                    break;
            }
        }
        if (tags.displayName.Length == 0)
        {
            tags.displayName = login;
        }
        return tags;
    }

    /// <summary>
    /// "broadcaster/1,subscriber/12" gives two badges with their versions.
    /// </summary>
    static ChatterBadge[] ParseBadges(string value)
    {
        List<ChatterBadge> badges = new List<ChatterBadge>();
        foreach (string item in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int slash = item.IndexOf('/');
            ChatterBadge badge = new ChatterBadge();
            badge.id = slash >= 0 ? item.Substring(0, slash) : item;
            badge.version = slash >= 0 ? item.Substring(slash + 1) : "";
            badges.Add(badge);
        }
        return badges.ToArray();
    }

    /// <summary>
    /// "25:0-4,12-16/1902:6-10" gives emote 25 at characters 0–4 and 12–16 and emote 1902 at 6–10.
    /// </summary>
    static List<ChatterEmote> ParseEmotes(string value)
    {
        List<ChatterEmote> emotes = new List<ChatterEmote>();
        foreach (string item in value.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int colon = item.IndexOf(':');
            if (colon < 0) continue;
            List<ChatterEmote.Index> indexes = new List<ChatterEmote.Index>();
            foreach (string range in item.Substring(colon + 1).Split(','))
            {
                string[] ends = range.Split('-');
                ChatterEmote.Index index = new ChatterEmote.Index();
                if (ends.Length == 2 && int.TryParse(ends[0], out index.startIndex) && int.TryParse(ends[1], out index.endIndex))
                {
                    indexes.Add(index);
                }
            }
            ChatterEmote emote = new ChatterEmote();
            emote.id = item.Substring(0, colon);
            emote.indexes = indexes.ToArray();
            emotes.Add(emote);
        }
        return emotes;
    }

    /// <summary>
    /// Tag values escape ';' as "\:", a space as "\s", '\' as "\\" and CR and LF as "\r" and "\n".
    /// </summary>
    static string Unescape(string value)
    {
        if (value.IndexOf('\\') < 0) return value;
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (c != '\\')
            {
                builder.Append(c);
                continue;
            }
            // A lone backslash at the end is dropped.
            if (++i >= value.Length) break;
            switch (value[i])
            {
                case ':': builder.Append(';'); break;
                case 's': builder.Append(' '); break;
                case 'r': builder.Append('\r'); break;
                case 'n': builder.Append('\n'); break;
                default: builder.Append(value[i]); break;
            }
        }
        return builder.ToString();
    }
}
