/*
 * Routes events by enum type to handlers kept in three tables: game actions, local actions and
 * tutorial interactions. Each Subscribe call wraps the handler, stores it under a fresh GUID
 * string and returns that string, which is the only handle for removing it later. Fire methods
 * scan every subscription in the matching table, keep those with the right type and generic
 * argument, and invoke them synchronously with the data cast to that argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class EventManager : Singleton<EventManager> {
    /// <summary>
    /// Outer key is the GUID returned by Subscribe; each inner dictionary, as filled here, holds
    /// one entry mapping the action type to a boxed GameAction&lt;T&gt;.
    /// </summary>
    private readonly Dictionary<string, Dictionary<ActionTypes, object>> _events =
        new Dictionary<string, Dictionary<ActionTypes, object>>();

    private readonly Dictionary<string, Dictionary<LocalActionTypes, object>> _eventsLocal =
        new Dictionary<string, Dictionary<LocalActionTypes, object>>();

    private readonly Dictionary<string, Dictionary<InteractionType, object>> _eventsTutorial =
        new Dictionary<string, Dictionary<InteractionType, object>>();

    /// <summary>
    /// The T used here must match the T later passed to Fire, or the handler is skipped.
    /// </summary>
    public static string Subscribe<T>(ActionTypes type, Action<T> action) where T : new() {
        var newGameAction = new GameAction<T> {
            Action = action
        };
        
        var guidKey = Guid.NewGuid().ToString();
        // A fresh GUID is practically never already present, so the else branch is the normal
        // path; either way the inner dictionary exists before Add.
        if (Instance._events.ContainsKey(guidKey))
        {
            if (Instance._events[guidKey] == null)
            {
                Instance._events[guidKey] = new Dictionary<ActionTypes, object>();
            }
        }
        else
        {
            Instance._events.Add(guidKey, new Dictionary<ActionTypes, object>());
        }
        
        Instance._events[guidKey].Add(type, newGameAction);
        return guidKey;
    }

    /// <summary>
    /// A null or unknown GUID is ignored; only the game-action table is touched.
    /// </summary>
    public static void UnSubscribe(string guid) {
        if (guid != null && Instance._events.ContainsKey(guid)) {
            Instance._events.Remove(guid);
        }
    }

    public static void Fire<T>(ActionTypes type, object data) where T : new() {
        // ToList snapshots the matches first, so a handler that subscribes or unsubscribes during
        // Fire does not change the dictionary under the enumeration. OfType filters on the exact
        // wrapper type: an Action<int> handler is not reached by Fire<long>.
        foreach ( var gameAction in Instance._events.SelectMany(e => e.Value)
                                                    .Where(e => e.Value != null && e.Key == type)
                                                    .Select(e => e.Value)
                                                    .OfType<GameAction<T>>()
                                                    .ToList() ) 
        {
            if (data != null) {
                // Throws InvalidCastException when data is not a T; a boxed int cast to long
                // fails.
                var eventData = (T) data;
                gameAction.Action?.Invoke(eventData);
            } else {
                // Null data yields default(T), such as null or 0.
                gameAction.Action?.Invoke(default);
            }
        }
    }
    
    #region Local Actions

    public static string SubscribeLocal<T>(LocalActionTypes type, Action<T> action) {
        var newGameAction = new LocalGameAction<T> {
            Action = action
        };

        var guidKey = Guid.NewGuid().ToString();
        if (Instance._eventsLocal.ContainsKey(guidKey))
        {
            if (Instance._eventsLocal[guidKey] == null)
            {
                Instance._eventsLocal[guidKey] = new Dictionary<LocalActionTypes, object>();
            }
        }
        else
        {
            Instance._eventsLocal.Add(guidKey, new Dictionary<LocalActionTypes, object>());
        }

        Instance._eventsLocal[guidKey].Add(type, newGameAction);
        return guidKey;
    }
    
    /// <summary>
    /// Same as above, but overload resolution on InteractionType sends it to _eventsTutorial.
    /// </summary>
    public static string SubscribeLocal<T>(InteractionType type, Action<T> action) {
        var newGameAction = new LocalGameAction<T> {
            Action = action
        };

        var guidKey = Guid.NewGuid().ToString();
        if (Instance._eventsTutorial.ContainsKey(guidKey))
        {
            if (Instance._eventsTutorial[guidKey] == null)
            {
                Instance._eventsTutorial[guidKey] = new Dictionary<InteractionType, object>();
            }
        }
        else
        {
            Instance._eventsTutorial.Add(guidKey, new Dictionary<InteractionType, object>());
        }

        Instance._eventsTutorial[guidKey].Add(type, newGameAction);
        return guidKey;
    }

    /// <summary>
    /// Both local tables are checked because both SubscribeLocal overloads hand out GUIDs removed
    /// here.
    /// </summary>
    public static void UnSubscribeLocal(string guid) {
        if (guid == null) {
            return;
        }
        if (Instance._eventsLocal.ContainsKey(guid)) {
            Instance._eventsLocal.Remove(guid);
        }
        if (Instance._eventsTutorial.ContainsKey(guid)) {
            Instance._eventsTutorial.Remove(guid);
        }
    }

    public static void FireLocal<T>(LocalActionTypes type, object data) {
        foreach ( var gameAction in Instance._eventsLocal.SelectMany(e => e.Value)
                                                    .Where(e => e.Value != null && e.Key == type)
                                                    .Select(e => e.Value)
                                                    .OfType<LocalGameAction<T>>()
                                                    .ToList() ) 
        {
            if (data != null) {
                var eventData = (T) data;
                gameAction.Action?.Invoke(eventData);
            } else {
                gameAction.Action?.Invoke(default);
            }
        }
    }
    
    /// <summary>
    /// Reaches only handlers from the InteractionType overload of SubscribeLocal.
    /// </summary>
    public static void FireLocal<T>(InteractionType type, object data) {
        foreach ( var gameAction in Instance._eventsTutorial.SelectMany(e => e.Value)
                                             .Where(e => e.Value != null && e.Key == type)
                                             .Select(e => e.Value)
                                             .OfType<LocalGameAction<T>>()
                                             .ToList() ) 
        {
            if (data != null) {
                var eventData = (T) data;
                gameAction.Action?.Invoke(eventData);
            } else {
                gameAction.Action?.Invoke(default);
            }
        }
    }
    #endregion
}
