/// <summary>
/// One chat message from a viewer: who sent it (login and the tags Twitch sends with it, such as
/// the display name and colour), the channel and the text. star is the review rating the listener
/// gives a "!review" message.
/// </summary>
[System.Serializable]
public class Chatter
{
    public string login;
    public string channel;
    public string message;
    public IRCTags tags = new IRCTags();
    public int star;
}
