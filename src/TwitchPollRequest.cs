using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The body of a Twitch poll creation request; field names are Twitch's keys.
/// </summary>
[System.Serializable]
public class TwitchPollRequest
{
    public string broadcaster_id;
    public string title;
    public List<TwitchPollChoice> choices;
    public int duration;

    public static TwitchPollRequest Create(string broadcasterId, string title, int duration, string[] options)
    {
        return new TwitchPollRequest
        {
            broadcaster_id = broadcasterId,
            title = title,
            duration = duration,
            choices = options.Select(x => new TwitchPollChoice { title = x }).ToList()
        };
    }

    [System.Serializable]
    public class TwitchPollChoice
    {
        public string title;
    }
}
