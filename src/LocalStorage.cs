/*
 * Keeps rows that tie an item's AssetId to its GameObject and to the item itself. Rows added
 * through AddOrUpdate stay unique per AssetId. Lookups are linear scans that return null when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class LocalStorageRow
{
    [field: SerializeField]
    public string AssetId { get; set; }
    [field: SerializeField]
    public GameObject Obj { get; set; }
    [field: SerializeField]
    public XItem Item { get; set; }
}
[System.Serializable]
public class LocalStorage
{
    [field: SerializeField]
    public List<LocalStorageRow> Objects { get; set; }


    public LocalStorage()
    {
        Objects = new List<LocalStorageRow>();

    }
    /// <summary>
    /// If a row with the same AssetId exists, its object and item are replaced; otherwise a row is
    /// appended. Repeated calls for one AssetId therefore keep a single row.
    /// </summary>
    public void AddOrUpdate(XItem good, GameObject o)
    {
        var obje = Objects.FirstOrDefault(x => x.AssetId == good.AssetId);
        if (obje != null)
        {
            obje.Obj = o;
            obje.Item = good;
            return;
        }
        Objects.Add(new LocalStorageRow
        {
            AssetId = good.AssetId,
            Obj = o,
            Item = good
        });
    }
    public void Clear()
    {
        Objects.Clear();
    }
    public void Remove(XItem good)
    {
        // Builds a new list without any row for this AssetId instead of removing in place, so
        // every matching row is dropped.
        Objects = Objects.Where(x => x.AssetId != good.AssetId).ToList();
    }
    public GameObject GetGameObject(string assetId)
    {
        var good = Objects.FirstOrDefault(x => x.AssetId == assetId);
        if (good != null)
            return good.Obj;
        return null;
    }
    public XItem GetGood(string assetId)
    {
        var good = Objects.FirstOrDefault(x => x.AssetId == assetId);
        if (good != null)
            return good.Item;
        return null;
    }
    public int Count()
    {
        return Objects.Count();
    }
}
