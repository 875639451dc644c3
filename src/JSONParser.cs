/*
 * Reads a JSON file whose controls array describes UI entries. One method instantiates one prefab
 * per entry under a parent, and the other collects each entry's Key. Both static methods catch
 * every exception, log a not-found message and return null, so callers get null for a file that
 * exists but fails to parse as well as for a missing one.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Mirror;
using UnityEngine;

public class JSONParser : Singleton<JSONParser>
{
	public static List<UIItem> ParseDataToPrefab(string filePath,GameObject prefab,Transform transform)
	{
		try
		{
			var data = JsonUtility.FromJson<DataList>(File.ReadAllText(filePath));
			var list = data.controls;
			List<UIItem> items = new List<UIItem>();
			foreach (var jsonData in list.ToList())
			{
				var item = Instantiate(prefab,transform).GetComponent<UIItem>();

				item.SetItem(jsonData);
				items.Add(item);
			}

			return items;
		}
		catch (System.Exception)
		{
			Debug.Log("Game controls file not found in given path: "+filePath);
			return null;
		}
	}
	
	public static List<string> GetKeys(string filePath)
	{
		try
		{
			var data = JsonUtility.FromJson<DataList>(File.ReadAllText(filePath));
			var list = data.controls;
			List<string> keys = new List<string>();
			
			foreach (var jsonData in list.ToList())
			{
				keys.Add(jsonData.Key);
			}

			return keys;
		}
		catch (System.Exception)
		{
			Debug.Log("Game controls file not found in given path: "+filePath);
			return null;
		}
	}
    
}
