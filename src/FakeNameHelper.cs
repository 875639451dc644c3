/*
 * Loads a list of names from bot_names.json in Start and returns random picks of them on request,
 * prefixed "Bot_" when they are for bots.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

public class FakeNameHelper : Singleton<FakeNameHelper>
{
    public List<string> Names = new List<string>();

    public void Start()
    {
        var fileText = File.ReadAllText("bot_names.json");
        Names = JsonConvert.DeserializeObject<List<string>>(fileText);
    }

    public List<string> GetNames(int count, bool isBot)
    {
        if (Names is null || Names.Count == 0)
        {
            return new List<string>();
        }
        
        // A fresh Guid key per name shuffles the list, and Take caps the result, so asking for 5
        // names out of 3 gives 3.
        var shuffledNames = Names.OrderBy(x => System.Guid.NewGuid()).Take(count).ToList();
        if (isBot)
        {
            for (int i = 0; i < shuffledNames.Count; i++)
            {
                shuffledNames[i] = "Bot_" + shuffledNames[i];
            }
        }
        
        return shuffledNames;
    }
}
