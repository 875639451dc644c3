/*
 * Builds a backend request by round-tripping an object through JSON into a string-keyed
 * dictionary. It then adds either the admin key entry or the client key entry, chosen by isAdmin.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class Request
{
    public ActionTypes ActionType { get; set; }
    public string SessionId { get; set; }
    public Dictionary<string, object> Data { get; set; }
    public bool IsAdmin { get; set; } = false;
    public static Request Create(ActionTypes type, object o, bool isAdmin)
    {
        var request = new Request();
        request.ActionType = type;
        request.IsAdmin = isAdmin;
        // o must serialize to a JSON object whose property names become the Data keys; Add throws
        // if one of them already equals the key added below.
        var serializedObject = JsonConvert.SerializeObject(o);
        request.Data = JsonConvert.DeserializeObject<Dictionary<string, object>>(serializedObject);
        if (isAdmin)
        {
            request.Data.Add("API_KEY", "YOUR_ADMIN_API_KEY");
        }
        else
        {
            request.Data.Add("CLIENT_API_KEY", "YOUR_CLIENT_API_KEY");

        }
        return request;
    }
}
