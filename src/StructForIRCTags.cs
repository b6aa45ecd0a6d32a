/*
 * Plain data holders for parsed IRC traffic: the tags on a message (bits, color, names, ids,
 * badges, emotes, all with non-null defaults) and the parts of PRIVMSG and USERSTATE messages.
 */
using System.Collections.Generic;

[System.Serializable]
public class IRCTags{
    public int bits = 0;
    public string colorHex = "#FFFFFF";
    public string displayName = string.Empty;
    public string channelId = string.Empty;
    public string userId = string.Empty;
    public ChatterBadge[] badges = new ChatterBadge[0];
    public List<ChatterEmote> emotes = new List<ChatterEmote>();
}

public class IRCPrivmsg {
    public string login;
    public string channel;
    public string message;

    public IRCPrivmsg(string Login, string Channel, string Message) {
        login = Login;
        channel = Channel;
        message = Message;
    }
}

public class IRCUserstate {
    public string channel;

    public IRCUserstate(string Channel) {
        channel = Channel;
    }
}
