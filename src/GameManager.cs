/*
 * Reacts to local events from EventManager: Start registers handlers for error and success
 * messages, client connection changes, game end and achievements, which update the UI, Steam stats
 * or GameData when FireLocal sends the matching type. The returned GUIDs are not kept, so nothing
 * here unsubscribes them.
 */
using HeathenEngineering.SteamworksIntegration.API;
using UnityEngine;

public class GameManager : Singleton<GameManager> {
    public GameServerData GameData = new GameServerData();
    public bool GameIsReady = false;
    private GameObject _activePanel;

    private void Start() {
        EventManager.SubscribeLocal<GameResponse>(LocalActionTypes.Error, OnError);
        EventManager.SubscribeLocal<GameResponse>(LocalActionTypes.Success, OnSuccess);
        EventManager.SubscribeLocal<object>(LocalActionTypes.ClientDisconnected, OnClientDisconnected);
        EventManager.SubscribeLocal<object>(LocalActionTypes.ClientConnected, OnClientConnected);
        EventManager.SubscribeLocal<int>(LocalActionTypes.GameEnded, OnGameEnded);
        EventManager.SubscribeLocal<Achievements>(LocalActionTypes.Achievement, OnAchievementUnlocked);
    }


    private void OnError(GameResponse response) {
        Singleton<NotificationHelper>.Instance.ShowMessage(MessageType.Error, response.Message);
    }

    private void OnSuccess(GameResponse response) {
        Singleton<NotificationHelper>.Instance.ShowMessage(MessageType.Success, response.Message);
    }
    
    private void OnAchievementUnlocked(Achievements data) {
        // The enum member name from ToString is used as the achievement name; StoreStats then
        // commits it.
        StatsAndAchievements.Client.SetAchievement(data.ToString());
        StatsAndAchievements.Client.StoreStats();
    }

    private void OnClientDisconnected(object obj)
    {
        var connectionPanelObj = Resources.Load<GameObject>("Shared/Ui/ConnectionPanel");
        // Needs a GameObject named Canvas in the scene; _activePanel holds only the most recently
        // created panel.
        _activePanel = Instantiate(connectionPanelObj, GameObject.Find("Canvas").transform);
    }

    private void OnClientConnected(object obj)
    {
        if(_activePanel)
            Destroy(_activePanel);
    }

    /// <summary>
    /// team is not used; only the ended flag is set.
    /// </summary>
    private void OnGameEnded(int team) {
        GameData.IsGameEnded = true;
    }
}
