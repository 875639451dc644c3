using System;

/// <summary>
/// A party member as sent to the clients of a merged lobby: who they are and which role they took.
/// </summary>
[Serializable]
public class CustomLobbyPlayer
{
    public string PlayerId;
    public string PlayerName;
    public PlayerType PlayerType;
}
