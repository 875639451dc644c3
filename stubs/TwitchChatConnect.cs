// Stand-in for TwitchChatConnect's data types (TwitchChatConnect.Client.Data), written from src/: the game only names
// the namespace in a using directive and uses none of its types, so it holds one empty type to keep it declared.
namespace TwitchChatConnect.Client.Data
{
    public class TwitchChatMessage
    {
    }
}
