/// <summary>
/// Network state of the game and lobby network managers.
/// </summary>
public enum ConnectState { None, Client, Connecting, Disconnected, Server, LOBBY, STOPPED }
