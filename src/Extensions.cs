using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;

/// <summary>
/// Extension methods used across the game: string helpers, web reply conversion, the port cast and
/// the storage of goods in a castle object.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Case-insensitive equality, e.g. "English" and "english" match.
    /// </summary>
    public static bool StringCompare(this string a, string b)
    {
        return StringCompare(a, b, true);
    }

    /// <summary>
    /// Non-extension form, so `using static Extensions` can call it by its simple name.
    /// </summary>
    public static bool StringCompare(string a, string b, bool ignoreCase = true)
    {
        return string.Equals(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }

    /// <summary>
    /// Trims a server string and drops control characters (line breaks, tabs), so it can be used in
    /// a resource path.
    /// </summary>
    public static string Clean(this string s)
    {
        if (s == null)
        {
            return null;
        }

        return new string(s.Trim().Where(c => !char.IsControl(c)).ToArray());
    }

    /// <summary>
    /// Re-encodes the text as UTF-8; characters UTF-8 cannot carry (lone surrogates in a Steam
    /// name) become U+FFFD, so the name travels safely in the login request.
    /// </summary>
    public static string UnicodeToUTF8(this string s)
    {
        if (s == null)
        {
            return null;
        }

        return Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(s));
    }

    /// <summary>
    /// The Data of a web reply as T. Replies are parsed with Newtonsoft, so Data is a JToken; any
    /// other object goes through a JSON round trip.
    /// </summary>
    public static T ToObject<T>(this object o)
    {
        if (o == null)
        {
            return default;
        }

        if (o is JToken token)
        {
            return token.ToObject<T>();
        }

        if (o is T value)
        {
            return value;
        }

        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o));
    }

    /// <summary>
    /// A port number as the transport takes it; throws when it is outside 0..65535.
    /// </summary>
    public static ushort ToPort(this int port)
    {
        return Convert.ToUInt16(port);
    }

    /// <summary>
    /// Sets a translated text with the font of its language; a null font keeps the current one.
    /// </summary>
    public static void SetTextContent(this TextMeshProUGUI text, TMP_FontAsset font, string content)
    {
        if (font != null)
        {
            text.font = font;
        }

        text.text = content;
    }

    #region Castle object storage

    /// <summary>
    /// Stores a good in the castle object, at its own level, and shows it on the clients.
    /// </summary>
    public static void AddToStorage(this SyncDictionary<string, XItem> storage, XItem good, CastleObject co)
    {
        storage.AddToStorage(good, co, good.Level);
    }

    /// <summary>
    /// Stores a good in the castle object at the given level and shows it on the clients. The
    /// storage is keyed by AssetId; a good without one gets a new id.
    /// </summary>
    public static void AddToStorage(this SyncDictionary<string, XItem> storage, XItem good, CastleObject co, int level)
    {
        if (good == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(good.AssetId))
        {
            good.AssetId = Guid.NewGuid().ToString();
        }

        good.Level = level;
        good.Team = co.Team;
        storage[good.AssetId] = good;
        co.CreateProductionGood(new List<XItem> { good }, false);
    }

    /// <summary>
    /// Stores count new goods of a type, in the given state and level, e.g. the outputs of a
    /// finished process, and shows them on the clients.
    /// </summary>
    public static void AddMultipleToStorage(this SyncDictionary<string, XItem> storage, XItemTypes type, ProductionGoodState state, int count, CastleObject co, int level)
    {
        var goods = new List<XItem>();
        for (int i = 0; i < count; i++)
        {
            var good = GameScenario.GetObjectDecleration(type, co.Team);
            // Each good needs its own id, since the storage is keyed by it.
            good.AssetId = Guid.NewGuid().ToString();
            good.CurrentState = state;
            good.Level = level;
            good.Team = co.Team;
            storage[good.AssetId] = good;
            goods.Add(good);
        }

        if (goods.Count > 0)
        {
            co.CreateProductionGood(goods, false);
        }
    }

    /// <summary>
    /// Takes a good out of the castle object and removes its visual on the clients.
    /// </summary>
    public static void RemoveFromStorage(this SyncDictionary<string, XItem> storage, XItem good, CastleObject co)
    {
        if (good == null || good.AssetId == null || !storage.Remove(good.AssetId))
        {
            return;
        }

        co.RemoveProductionGood(new List<XItem> { good });
    }

    /// <summary>
    /// Empties the castle object and removes every visual of its goods on the clients.
    /// </summary>
    public static void ClearStorage(this SyncDictionary<string, XItem> storage, CastleObject co)
    {
        var goods = storage.Values.ToList();
        storage.Clear();
        if (goods.Count > 0)
        {
            co.RemoveProductionGood(goods);
        }
    }

    #endregion
}
