/*
 * Turns Twitch chat into pools of chatters and a timed three-way vote on game events. Start finds
 * the TwitchIRC object, waits for it to connect, and then routes every chat message to NewMessage.
 * NewMessage files senders of "!review", "!npc", "!police" and "!thief" into separate lists,
 * passes "!comment" text to a matching station customer, and counts "1" to "3" as votes. The
 * GetRandom methods draw chatters out of those lists for other code. OnTwitchEventStarted opens a
 * poll of three distinct event types. FixedUpdate counts down its 90 seconds and redraws the bars,
 * then hands the leading type to OnEventStarted, which closes the poll and fires the event.
 */
using Group3d.Notifications;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

using UnityEngine.Localization.Settings;

public class ExampleIRCListener : MonoBehaviour
{
    /// <summary>
    /// Assigned at the top of Start, so it stays null until this component's Start has run.
    /// </summary>
    public static ExampleIRCListener instance;

    public TwitchIRC IRC;

    /// <summary>
    /// Pools filled by NewMessage, one per command. When a pool holds more than 1000 entries, the
    /// next sign-up first drops its oldest 200.
    /// </summary>
    public List<Chatter> registeredNames = new List<Chatter>();
    public List<Chatter> registeredReviewNames = new List<Chatter>();
    public List<Chatter> registeredPoliceNames = new List<Chatter>();
    public List<Chatter> registeredThiefNames = new List<Chatter>();

    /// <summary>
    /// The poll in progress. Its globalEventTypes and votes each hold three entries, and index 0 to
    /// 2 matches the chat votes "1" to "3".
    /// </summary>
    private GlobalEvent currentEvent;

    public Chatter latestChatter;

    public bool IsEventActive = false;

    /// <summary>
    /// Seconds left in the poll, set to 90 when a poll opens.
    /// </summary>
    private float eventCalculationTime = 0f;

    public GameObject eventUIParent;
    public GameObject eventUIObject;

    public Transform eventContent;

    /// <summary>
    /// Scans a copy of the review pool passed through Shuffle and returns the first chatter whose
    /// star equals rating, removing that chatter from the pool. Returns null when the pool is empty
    /// or no star matches.
    /// </summary>
    public Chatter GetRandomChatter(int rating)
    {
        if(registeredReviewNames.Count <= 0)
        {
            return null;
        }
        List<Chatter> newList = registeredReviewNames.ToList().Shuffle().ToList();
        for(int i = 0; i < newList.Count; i++)
        {
            if(newList[i] == null) continue;
            if(newList[i].star == rating)
            {
                Chatter reviewer = newList[i];
                registeredReviewNames.Remove(reviewer);
                return reviewer;
            }
        }
        return null;
    }

    public Chatter GetRandomChatter()
    {
        if(registeredNames.Count <= 0)
        {
            return null;
        }
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1.
        // Removing the pick keeps it from being handed out again.
        var chatter = registeredNames[Random.Range(0, registeredNames.Count)];
        registeredNames.Remove(chatter);
        return chatter;
    }

    public Chatter GetRandomPoliceChatter()
    {
        if(registeredPoliceNames.Count <= 0)
        {
            return null;
        }
        var chatter = registeredPoliceNames[Random.Range(0, registeredPoliceNames.Count)];
        registeredPoliceNames.Remove(chatter);
        return chatter;
    }

    public Chatter GetRandomThiefChatter()
    {
        if(registeredThiefNames.Count <= 0)
        {
            return null;
        }
        var chatter = registeredThiefNames[Random.Range(0, registeredThiefNames.Count)];
        registeredThiefNames.Remove(chatter);
        return chatter;
    }

    public TextMeshProUGUI eventTimeText;

    /// <summary>
    /// Start runs as a coroutine. The chat listener is attached only once IRC reports connected, so
    /// earlier messages never reach NewMessage.
    /// </summary>
    IEnumerator Start()
    {
        instance = this;

        eventUIParent.SetActive(false);

        IRC = GameObject.Find("TwitchIRC").GetComponent<TwitchIRC>();

        yield return new WaitUntil(() => IRC && IRC.connected);

        IRC.newChatMessageEvent.AddListener(NewMessage);
    }

    private void FixedUpdate()
    {
        if(IsEventActive && IRC && IRC.connected)
        {
            // Redraws the bars only on FixedUpdate calls that fall in a frame whose number is a
            // multiple of 10. The countdown text updates on every call.
            if(Time.frameCount % 10 == 0)
            {
                Refresh(currentEvent);
            }
            // Decrements by the fixed step, so the poll lasts 90 seconds of game time.
            eventCalculationTime -= Time.fixedDeltaTime;
            eventTimeText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Seconds Left"), eventCalculationTime.ToString("F1"));
            if(eventCalculationTime <= 0)
            {
                // OnEventStarted clears IsEventActive, so this branch fires once per poll.
                OnEventStarted(currentEvent.globalEventTypes[GetLeadingIndex()]);
            }
        }
    }

    public void OnTwitchEventStarted()
    {
        // A poll opens only when none is running, IRC is connected, Twitch is switched on in the
        // settings, and the vote panel is hidden.
        if(!IsEventActive && IRC && IRC.connected && SlimUI.ModernMenu.UISettingsManager.twitchActive && !eventUIParent.activeSelf)
        {
            GlobalEvent poll = new GlobalEvent();
            poll.globalEventTypes = new List<EventManager.EventType>();
            var eventNames = System.Enum.GetNames(typeof(EventManager.EventType));
            List<int> typeIndices = new List<int>();
            // Drawing three indices without replacement gives three distinct types. Each name's
            // position is cast as its enum value. The enum needs at least three members, or the
            // third draw indexes an empty list.
            for(int i = 0; i < eventNames.Length; i++)
            {
                typeIndices.Add(i);
            }
            for(int i = 0; i < 3; i++)
            {
                var ind = Random.Range(0, typeIndices.Count);
                EventManager.EventType type = ((EventManager.EventType)typeIndices[ind]);
                poll.globalEventTypes.Add(type);
                typeIndices.RemoveAt(ind);
            }
            poll.votes = new List<int>();
            for(int i = 0; i < 3; i++)
            {
                poll.votes.Add(0);
            }
            currentEvent = poll;
            eventCalculationTime = 90f;
            Refresh(currentEvent);
            eventUIParent.SetActive(true);
            IsEventActive = true;
        
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Voting has started!"));
        }
    }

    void Refresh(GlobalEvent globalEvent)
    {
        // The rows are rebuilt from scratch on each call. Each row shows the localized type name,
        // its vote key 1 to 3, and a bar scaled by GetVoteBarMax.
        eventContent.Clear();
        for(int i = 0; i < 3; i++)
        {
            var ui = Instantiate(eventUIObject, eventContent);
            var type = globalEvent.globalEventTypes[i];
            var index = i;
            ui.GetComponent<UIContent>().nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "EventTypeBasic_" + type);
            ui.GetComponent<UIContent>().descriptionText.text = string.Format("{0}", index + 1);
            ui.GetComponent<UIContent>().slider.maxValue = GetVoteBarMax();
            ui.GetComponent<UIContent>().slider.value = globalEvent.votes[i];
        }
    }

    int GetVoteBarMax () 
    {
        // The highest vote count plus 10. For example, votes 4, 7 and 2 give a maximum of 17, so
        // no bar ever fills.
        return currentEvent.votes.OrderBy(x => x).ToList().Reverse<int>().ToList()[0] + 10;
    }

    int GetLeadingIndex()
    {
        // Only a strictly higher count replaces the leader, so ties keep the earlier index and a
        // poll with no votes picks index 0. For example, votes 3, 5, 5 return 1.
        int ind = 0;
        int max = 0;
        for(int i = 0; i < currentEvent.votes.Count; i++)
        {
            if(currentEvent.votes[i] > max)
            {
                max = currentEvent.votes[i];
                ind = i;
            }
        }
        return ind;
    }

    public void OnEventStarted(EventManager.EventType eventType)
    {
        // Closes the poll and hides its panel before announcing the chosen type in brackets and
        // passing it to EventManager.
        IsEventActive = false;
        eventUIParent.SetActive(false);
        Notifications.Send("[" + LocalizationSettings.StringDatabase.GetLocalizedString("UI", "EventTypeBasic_" + eventType) + "]");
        EventManager.instance.OnEvent(eventType);
    }

    bool Contains(string displayName)
    {
        for(int i = 0; i < registeredNames.Count; i++)
        {
            // These checks match the display name exactly, so letter case matters.
            if(registeredNames[i].tags.displayName == displayName)
            {
                return true;
            }
        }
        return false;
    }

    bool ContainsReview(string displayName)
    {
        int containsTime = 0;
        for(int i = 0; i < registeredReviewNames.Count; i++)
        {
            if(registeredReviewNames[i].tags.displayName == displayName)
            {
                containsTime++;
            }
        }
        // Unlike the other pools, a name counts as present only after more than 4 entries. One
        // viewer can therefore hold up to 5 review entries, each with its own star.
        return containsTime > 4;
    }

    bool ContainsPolice(string displayName)
    {
        for(int i = 0; i < registeredPoliceNames.Count; i++)
        {
            if(registeredPoliceNames[i].tags.displayName == displayName)
            {
                return true;
            }
        }
        return false;
    }

    bool ContainsThief(string displayName)
    {
        for(int i = 0; i < registeredThiefNames.Count; i++)
        {
            if(registeredThiefNames[i].tags.displayName == displayName)
            {
                return true;
            }
        }
        return false;
    }

    
    public void NewMessage( Chatter chatter )
    {
        // "!review <stars> <text>" takes text of 2 to 35 characters, counting inner spaces. A
        // non-numeric star gives a random 0 to 5, and a number outside 0 to 5 is held to it. With
        // text only, the star is random. A bare "!review" is registered with its star unchanged.
        if(chatter.message.StartsWith("!review") || chatter.message.StartsWith("!REVIEW"))
        {
            // Splits on single spaces. Repeated spaces yield empty pieces, which still add a
            // separating space to the text and count toward its length.
            var strings = chatter.message.Split(' ');
            if(strings.Length >= 3)
            {
                string desc = "";
                for(int i = 2; i < strings.Length; i++)
                {
                    desc += strings[i];
                    if(i < strings.Length - 1)
                    {
                        desc += " ";
                    }
                }
                // For example, "!review 4 great place" gives text "great place" of 11 characters
                // and star 4, while "!review 9 ok" is kept with star 5.
                if(desc.Length > 35 || desc.Length <= 1)
                {
                    return;
                }
                else
                {
                    int stars;
                    if(!int.TryParse(strings[1], out stars))
                    {
                        chatter.star = Random.Range(0, 6);
                    }
                    else
                    {
                        chatter.star = Mathf.Clamp(stars, 0, 5);
                    }
                }
            }
            else if(strings.Length == 2)
            {
                var desc = strings[1];
                if(desc.Length > 35 || desc.Length <= 1)
                {
                    return;
                }
                chatter.star = Random.Range(0, 6);
            }
        // Because this is a prefix match, longer first words such as "!reviews 3 nice" take this
        // branch too.
        if(registeredReviewNames.Count> 1000)
            {
                registeredReviewNames.RemoveRange(0, 200);
            }
            if(!ContainsReview(chatter.tags.displayName))
            {
                registeredReviewNames.Add(chatter);
            }
        }
        else if(chatter.message == "!police" || chatter.message == "!POLICE")
        {
            if(registeredPoliceNames.Count> 1000)
            {
                registeredPoliceNames.RemoveRange(0, 200);
            }
            if(!ContainsPolice(chatter.tags.displayName))
            {
                registeredPoliceNames.Add(chatter);
            }
        }
        else if(chatter.message == "!thief" || chatter.message == "!THIEF")
        {
            if(registeredThiefNames.Count> 1000)
            {
                registeredThiefNames.RemoveRange(0, 200);
            }
            if(!ContainsThief(chatter.tags.displayName))
            {
                registeredThiefNames.Add(chatter);
            }
        }
        else if(chatter.message == "!npc" || chatter.message == "!NPC")
        {
            if(registeredNames.Count> 1000)
            {
                registeredNames.RemoveRange(0, 200);
            }
            if(!Contains(chatter.tags.displayName))
            {
                registeredNames.Add(chatter);
            }
        }
        else if(chatter.message.StartsWith("!comment") || chatter.message.StartsWith("!yorum"))
        {
            // Finds the first station customer whose name text equals the sender's display name,
            // then stops searching whether or not the comment is accepted.
            for(int i = 0; i < StationCustomer.stationCustomers.Count; i++)
            {
                var customer = StationCustomer.stationCustomers[i];
                if(customer.nameText.text == chatter.tags.displayName)
                {
                    var strings = chatter.message.Split(' ');
                    if(strings.Length <= 1)
                    {
                        break;
                    }
                    else
                    {
                        string desc = "";
                        int k = 1;
                        for(k = 1; k < strings.Length; k++)
                        {
                            desc += strings[k];
                            if(k < strings.Length - 1)
                            {
                                desc += " ";
                            }
                        }
                        // Needs more than 2 characters after the command word. The text is
                        // coloured with the sender's chat colour, or cyan if that colour does not
                        // parse.
                        if(desc.Length <= 2)
                        {
                            break;
                        }
                        else
                        {
                            if(ColorUtility.TryParseHtmlString(chatter.tags.colorHex, out var color))
                            {
                                customer.OnComment(desc, color);
                            }
                            else
                            {
                                customer.OnComment(desc, Color.cyan);
                            }
                            break;
                        }
                    }
                }
            }
        }

        // Runs after the command handling, for any message that is exactly "1", "2" or "3". There
        // is no limit on how often one viewer votes.
        if(IsEventActive)
        {
            if(chatter.message == "1")
            {
                currentEvent.votes[0] += 1;
            }
            else if(chatter.message == "2")
            {
                currentEvent.votes[1] += 1;
            }
            else if(chatter.message == "3")
            {
                currentEvent.votes[2] += 1;
            }
        }
    }
}
