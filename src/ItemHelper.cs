/*
 * Server-side setup for castles and the objects inside them. For each team, CreateCastles loads
 * that team's castle prefab and places it. It creates the castle's default units on its waypoints,
 * spawns it on the network, sets its team and builds its objects from the scenario's castle
 * layout. It then reads the game's player list and registers each team's players as opponents on
 * the other castle. The other methods fill a castle object's storage with produced goods, or spawn
 * one new castle object for a player, syncing ore level and filling goods for infinite items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

public class ItemHelper : Singleton<ItemHelper>
{
    /// <summary>
    /// positions must hold at least TeamCount entries, since the castle for team i is placed at
    /// positions[i]. The prefab is chosen by team index, so team 0 loads "Shared/Server/Castle0"
    /// and team 1 loads "Shared/Server/Castle1".
    /// </summary>
    public void CreateCastles(List<Transform> positions)
    {
        for (int i = 0; i < Singleton<SettingsHelper>.Instance.TeamCount; i++)
        {
            GameObject _castle = UnityEngine.Object.Instantiate(Resources.Load("Shared/Server/Castle" + i) as GameObject);
            _castle.transform.position = positions[i].localPosition;

            Castle _castleComp = _castle.GetComponent<Castle>();
            Singleton<UnitManager>.Instance.CreateDefaults(_castle.GetComponent<Castle>().Waypoints, i);
            NetworkServer.Spawn(_castle);

            _castleComp.SetCastle(i);
            CreateCastleObjects(_castleComp, i);
        }

        for (int i = 0; i < Singleton<SettingsHelper>.Instance.TeamCount; i++)
        {
            // The player list is parsed again on every pass of this loop, and only entries whose
            // Team equals the loop index are kept.
            IEnumerable<PlayerTeamData> _teamPlayers = JsonConvert.DeserializeObject<List<PlayerTeamData>>(GameNetworkManager.Instance.CurrentGame.PLAYERS).Where(x => x.Team == i);
            // Team 0's players become opponents of castle 1, and every other team's players become
            // opponents of castle 0, so this pairing only mirrors correctly with exactly two
            // teams.
            int _enemyTeam = i == 0 ? 1 : 0;
            Castle _enemyCastle = TeamHelper.GetCastle(_enemyTeam);
            foreach (var data in _teamPlayers)
            {
                CastlePlayer _player = new CastlePlayer();
                _player.NickName = data.NickName;
                _player.Team = data.Team;
                _player.PlayerId = data.SteamId;
                _player.Type = data.Role;

                _enemyCastle.Opponents.Add(_player);
            }
        }
    }

    public void CreateCastleObjects(Castle castle, int i)
    {
        // Every layout entry except BallistaHead becomes its own object, so Positions and
        // Rotations need one entry per team index.
        foreach (var obj in Singleton<GameScenario>.Instance.Game.Castle.Objects)
        {
            if (obj.ObjectType != XItemTypes.BallistaHead)
            {
                // get default properties
                XItem _newItem = GameScenario.GetObjectDecleration(obj.ObjectType, i);
                GameObject _go =
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Shared/Server/CastleObject"));
                // The object name carries the team, for example a ResourceName of "Tent" on team 1
                // gives "Tent[T:1]".
                _go.name = _newItem.ResourceName + "[T:" + castle.Team + "]";
                // set up positions
                Vector3 _position = castle.transform.position + new Vector3(obj.Positions[i].XPos, obj.Positions[i].YPos, obj.Positions[i].ZPos);

                // set team
                _newItem.Team = castle.Team;

                // store new objects
                _go.transform.position = _position;
                // The rotation entry is applied as Euler angles in degrees.
                _go.transform.rotation = Quaternion.Euler(new Vector3(obj.Rotations[i].XPos, obj.Rotations[i].YPos, obj.Rotations[i].ZPos));

                _go.GetComponent<CastleObject>().SetData(_newItem);

                NetworkTeam networkTeam = _go.GetComponent<NetworkTeam>();
                // teamId is "team" followed by the team number, e.g. "team0", the same form used
                // for objects made by CreateNewCastleObject.
                networkTeam.teamId = "team" + castle.Team;

                // spawn
                NetworkServer.Spawn(_go);

                if (_go.GetComponent<CastleObject>().Type == XItemTypes.Ballista)
                {
                    // Only objects whose resulting Type is Ballista get forceShown, and it is set
                    // after Spawn.
                    networkTeam.forceShown = true;
                }

                // Each goods type in the layout entry adds its team declaration to the object's
                // storage, keyed by that declaration's AssetId.
                foreach (XItemTypes item in obj.Goods)
                {
                    XItem _item = GameScenario.GetObjectDecleration(item, castle.Team);
                    _go.GetComponent<CastleObject>().StoredObjects.Add(_item.AssetId, _item);
                    _item.Team = castle.Team;
                }
            }
        }
    }

    /// <summary>
    /// Each goods type yields one cloned declaration, so produced items do not share state with the
    /// declaration. onCreate receives the new items in goods order, or an empty list when goods is
    /// empty.
    /// </summary>
    public void CreateProductionObjects(Castle castle, List<XItemTypes> goods, CastleObject obj, Action<List<XItem>> onCreate = null)
    {
        List<XItem> _newItems = new List<XItem>();
        foreach (var type in goods)
        {
            // new item
            XItem _newObj = GameScenario.GetObjectDecleration(type, castle.Team).Clone();
            obj.StoredObjects.AddToStorage(_newObj, obj);
            _newObj.Team = castle.Team;

            _newItems.Add(_newObj);
        }

        // finalize
        onCreate?.Invoke(_newItems);
    }

    /// <summary>
    /// The object is built on the server at (100, 100, 100) with no rotation, spawned, given a
    /// child, and filled with goods when infinite. onCreate gets the CastleObject only after all of
    /// that.
    /// </summary>
    public void CreateNewCastleObject(Player player, XItemTypes type, Action<CastleObject> onCreate = null)
    {
        // get default properties
        XItem _newItem = GameScenario.GetObjectDecleration(type, player.Team);
        GameObject _go = Resources.Load<GameObject>("Shared/Server/CastleObject");
        GameObject co = UnityEngine.Object.Instantiate(_go);
        co.name = _newItem.ResourceName + "[T:" + player.Team + "]";
        // set up positions
        Vector3 _position = Vector3.one * 100f;

        // set team
        _newItem.Team = player.Team;

        // Reset ore level
        if (type == XItemTypes.OreSource)
        {
            // A new OreSource takes the Level of the team's existing ore source when one is found,
            // so it starts at the same level.
            CastleObject oreSource = COHelper.Get(player.Team, XItemTypes.OreSource);
            // Sync up 
            if (oreSource != null)
                _newItem.Level = oreSource.Level;
        }

        // store new objects
        co.transform.position = _position;
        co.transform.rotation = Quaternion.identity;
        
        co.GetComponent<CastleObject>().SetData(_newItem);

        co.GetComponent<NetworkTeam>().teamId = "team" + player.Team;

        // spawn
        NetworkServer.Spawn(co);

        // CreateChild runs only after the object has been spawned.
        co.GetComponent<CastleObject>().CreateChild(true);

        Castle _castleComp = TeamHelper.GetCastle(player.Team);

        // The layout entry is looked up by the spawned object's Type. An infinite item needs such
        // an entry, because its Goods list is read below.
        XCastleObject _castleData = Singleton<GameScenario>.Instance.Game.Castle.Objects.FirstOrDefault(x => x.ObjectType == co.GetComponent<CastleObject>().Type);
        if (_newItem.IsInfinite)
        {
            CreateProductionObjects(_castleComp, _castleData.Goods, co.GetComponent<CastleObject>(), null);
        }

        onCreate?.Invoke(co.GetComponent<CastleObject>());
    }
}
