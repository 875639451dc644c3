using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// The game server's chat client for one streamer's Twitch channel. Connect opens a TCP
/// connection to the IRC server (IrcServer:IrcPort), logs in with PASS (the "oauth:" token) and
/// NICK, and joins #Channel. A background thread reads the lines; Update hands them out on the
/// main thread as events: chat lines (PRIVMSG), joins, parts, and everything else as server
/// messages. PINGs are answered. The Helix fields (ApiUrl, ClientId, Bearer, tokens) are kept
/// here for the API calls made about the same channel.
/// </summary>
public class TwitchIrc : MonoBehaviour
{
    public string IrcServer = "irc.chat.twitch.tv";
    public int IrcPort = 6667;
    public string ApiUrl = "https://api.twitch.tv/helix/";
    public string RefreshTokenUrl = "https://id.twitch.tv/oauth2/token";
    public string ClientId;
    public string ClientSecret;
    public string Bearer;
    public string RefreshToken;
    public string OauthToken;
    public string BroadcasterId;
    public string Channel;
    public int Team;

    public event Action OnConnected;
    public event Action<Irc.ChannelMessageEventArgs> OnChannelMessage;
    public event Action<Irc.UserJoinedEventArgs> OnUserJoined;
    public event Action<Irc.UserLeftEventArgs> OnUserLeft;
    public event Action<string> OnServerMessage;
    public event Action<Exception> OnExceptionThrown;

    private TcpClient _client;
    private StreamWriter _writer;
    private Thread _readThread;
    private volatile bool _isRunning;
    private readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
    private readonly ConcurrentQueue<Exception> _errors = new ConcurrentQueue<Exception>();
    private readonly object _sendLock = new object();

    public void Connect()
    {
        Disconnect();

        string channel = Channel.ToLowerInvariant();
        _isRunning = true;
        _readThread = new Thread(() => Run(channel)) { IsBackground = true, Name = "TwitchIrc" };
        _readThread.Start();
    }

    public void Disconnect()
    {
        if (!_isRunning)
        {
            return;
        }

        _isRunning = false;

        try
        {
            Send("PART #" + Channel.ToLowerInvariant());
        }
        catch (Exception)
        {
            // The connection may already be gone; closing below is all that is left to do.
        }

        _client?.Close();
        _client = null;
        _writer = null;
    }

    private void Run(string channel)
    {
        TcpClient client = null;
        try
        {
            client = new TcpClient(IrcServer, IrcPort);
            _client = client;
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            _writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };

            Send("PASS " + OauthToken);
            Send("NICK " + channel);
            Send("JOIN #" + channel);

            string line;
            while (_isRunning && (line = reader.ReadLine()) != null)
            {
                _lines.Enqueue(line);
            }

            if (_isRunning)
            {
                throw new IOException("Twitch chat connection closed by the server");
            }
        }
        catch (Exception e)
        {
            // Errors after Disconnect come from closing the socket and are not reported.
            if (_isRunning)
            {
                _isRunning = false;
                _errors.Enqueue(e);
            }
        }
        finally
        {
            client?.Close();
        }
    }

    private void Send(string line)
    {
        lock (_sendLock)
        {
            _writer?.WriteLine(line);
        }
    }

    private void Update()
    {
        while (_lines.TryDequeue(out var line))
        {
            Handle(line);
        }

        while (_errors.TryDequeue(out var error))
        {
            OnExceptionThrown?.Invoke(error);
        }
    }

    /// <summary>
    /// Lines look like "[@tags] [:nick!user@host] COMMAND params [:trailing]".
    /// </summary>
    private void Handle(string line)
    {
        string rest = line;

        if (rest.StartsWith("@"))
        {
            int tagsEnd = rest.IndexOf(' ');
            rest = tagsEnd < 0 ? "" : rest.Substring(tagsEnd + 1);
        }

        string nick = "";
        if (rest.StartsWith(":"))
        {
            int prefixEnd = rest.IndexOf(' ');
            string prefix = prefixEnd < 0 ? rest.Substring(1) : rest.Substring(1, prefixEnd - 1);
            int bang = prefix.IndexOf('!');
            nick = bang < 0 ? prefix : prefix.Substring(0, bang);
            rest = prefixEnd < 0 ? "" : rest.Substring(prefixEnd + 1);
        }

        int commandEnd = rest.IndexOf(' ');
        string command = commandEnd < 0 ? rest : rest.Substring(0, commandEnd);
        string parameters = commandEnd < 0 ? "" : rest.Substring(commandEnd + 1);

        switch (command)
        {
            case "PING":
                if (_isRunning)
                {
                    Send("PONG " + parameters);
                }
                break;
            case "001":
                OnConnected?.Invoke();
                break;
            case "PRIVMSG":
                int textStart = parameters.IndexOf(" :", StringComparison.Ordinal);
                string message = textStart < 0 ? "" : parameters.Substring(textStart + 2);
                OnChannelMessage?.Invoke(new Irc.ChannelMessageEventArgs { From = nick, Message = message });
                break;
            case "JOIN":
                OnUserJoined?.Invoke(new Irc.UserJoinedEventArgs());
                break;
            case "PART":
                OnUserLeft?.Invoke(new Irc.UserLeftEventArgs());
                break;
            default:
                OnServerMessage?.Invoke(line);
                break;
        }
    }

    private void OnDestroy()
    {
        Disconnect();
    }
}
