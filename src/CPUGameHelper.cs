/*
 * Runs a scripted CPU opponent. Init starts a fresh CPUGame for the CPU team, subscribes to the
 * GetCpuGame event and requests the script for a difficulty. OnCpuGameData then fills the game's
 * type, difficulty and timed steps from the reply. StartCpuGame, only in a "PVE" game, ticks
 * CheckStep once a second; each tick advances Second and hands the step scheduled for that second
 * to ActivateMinion. ActivateMinion either spawns and equips a unit at the CPU castle or starts
 * siege weapon production. The reply must arrive before the first tick, since CheckStep reads
 * Game.Steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;

public class CPUGameHelper : Singleton<CPUGameHelper>
{
    [SerializeField]
    public CPUGame Game;
    /// <summary>
    /// Replacing Game drops any earlier script. The reply comes back later through OnCpuGameData,
    /// not during this call.
    /// </summary>
    public void Init(int team, int difficulty)
    {
        Game = new CPUGame();

        CpuTeam = team;

        //--- Game Data
        EventManager.Subscribe<List<Dictionary<string, object>>>(ActionTypes.GetCpuGame, OnCpuGameData);

        // The request carries a fixed game type and the difficulty that the caller passed in.
        Dictionary<string, object> dictionary = new Dictionary<string, object>();

        dictionary.Add("GAME_TYPE", "1VSCPU");
        dictionary.Add("DIFFICULTY", difficulty);

        Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.GetCpuGame, dictionary, true));
    }

    void OnCpuGameData(List<Dictionary<string, object>> data)
    {
        // An empty reply leaves Game with its default type and difficulty, and leaves Steps unset.
        if (data.Count > 0)
        {
            // Only the first row's TYPE and DIFFICULTY are read. A TYPE other than these two
            // strings leaves Game.Type unchanged.
            if(data[0]["TYPE"].ToString() == "1VSCPU")
            {
                Game.Type = CPUGameType.OneVsCpu;
            }else if(data[0]["TYPE"].ToString() == "4VSCPU")
            {
                Game.Type = CPUGameType.FourVsCpu;
            }

            Game.Diffuclty = Convert.ToInt32(data[0]["DIFFICULTY"]);
            

            // Serializing the rows to JSON and reading them back maps each dictionary's keys onto
            // CpuGameStep members by name, so each row becomes one step.
            var steps = JsonConvert.DeserializeObject<List<CpuGameStep>>(JsonConvert.SerializeObject(data));

            Game.Steps = steps;
        }
    }

    public int CurrentStep = -1;

    /// <summary>
    /// Starting at -1 means the first tick raises Second to 0, so a step with SECOND 0 fires one
    /// second after StartCpuGame.
    /// </summary>
    public int Second = -1;
    
    public int CpuTeam = -1;

    public void StartCpuGame()
    {
        if(GameNetworkManager.Instance.CurrentGame.GAME_TYPE == "PVE")
        {
            // The method is invoked by its name string, first after 1 second and then every
            // second, so renaming CheckStep would silently stop the script.
            InvokeRepeating("CheckStep", 1, 1);
        }
    }

    void CheckStep()
    {
        Second++;

        // Only the first step for a given second is used. If two rows share a SECOND, the later
        // one never fires. For example, steps at 0 and 3 fire 1 and 4 seconds after start.
        var step = Game.Steps.FirstOrDefault(x => x.SECOND == Second);

        if(step != null)
        {
            ActivateMinion(step);
        }
    }
    void ActivateMinion(CpuGameStep step)
    {
        Unit unit;
        // A TYPE matching none of these strings stays Unsetted, which is not SiegeWeapon, so it
        // still goes through AssignType.
        UnitTypes unitType = UnitTypes.Unsetted;
        if(step.TYPE == "INFANTRY")
        {
            unitType = UnitTypes.Infantry;
        }
        else if(step.TYPE == "ARCHER")
        {
            unitType = UnitTypes.Archer;
        }
        else if(step.TYPE == "CAVALRY")
        {
            unitType = UnitTypes.Cavalry;
        }
        else if(step.TYPE == "SIEGE_WEAPON")
        {
            unitType = UnitTypes.SiegeWeapon;
        }

        if(unitType != UnitTypes.SiegeWeapon)
        {
            // AssignType must leave a unit at the castle's Wear waypoint, because the next lines
            // equip that waypoint's Unit.
            Singleton<UnitManager>.Instance.AssignType(unitType, CpuTeam, TeamHelper.GetCastle(CpuTeam).Waypoints);

            var wp = TeamHelper.GetCastle(CpuTeam).Waypoints.FirstOrDefault(x => x.Type == WaypointType.Wear );

            unit = wp.Unit.GetComponent<Unit>();

            // Each item waits for the previous Wear callback plus delays. Armor is tried only
            // after a sword is worn, and a shield only after armor. With SWORD -1 nothing is worn.
            // Armor starts 2 seconds after the sword finishes, and the shield 1 second after the
            // armor finishes.
            if(step.TYPE == "INFANTRY")
            {
                if(step.SWORD > -1)
                {
                    unit.Helper.Wear(XItemTypes.Sword, step.SWORD, ()=> {
                        DOVirtual.DelayedCall(1, ()=> {
                            if(step.ARMOR > -1) 
                            {
                                DOVirtual.DelayedCall(1, ()=> {
                                    unit.Helper.Wear(XItemTypes.Armor, step.ARMOR, ()=> {
                                        DOVirtual.DelayedCall(1, ()=> {
                                            if(step.SHIELD > -1)
                                            {
                                                unit.Helper.Wear(XItemTypes.Shield, step.SHIELD, null);
                                            }
                                        });
                                    });
                                });
                            }
                        });
                    });
                }
            }else if(step.TYPE == "ARCHER")
            {
                // The arbalet goes on 1 second after the armor finishes, and is skipped entirely
                // when ARMOR is -1.
                if(step.ARMOR > -1)
                {
                    unit.Helper.Wear(XItemTypes.Armor, step.ARMOR, ()=> {
                        DOVirtual.DelayedCall(1, ()=> {
                            if(step.ARBALET > -1)
                            {
                                unit.Helper.Wear(XItemTypes.Arbalet, step.ARBALET, null);
                            }

                        });
                    });
                }
            }else if(step.TYPE == "CAVALRY")
            {
                // This chain has the same timing and gating as infantry, with VEHICLE giving a
                // horse in place of the shield.
                if(step.SWORD > -1)
                {
                    unit.Helper.Wear(XItemTypes.Sword, step.SWORD, ()=> {

                        DOVirtual.DelayedCall(1, ()=> {
                            if(step.ARMOR > -1) 
                            {
                                DOVirtual.DelayedCall(1, ()=> {
                                    unit.Helper.Wear(XItemTypes.Armor, step.ARMOR, ()=> {
                                        DOVirtual.DelayedCall(1, ()=> {
                                            if(step.VEHICLE > -1)
                                            {
                                                unit.Helper.Wear(XItemTypes.Horse, step.VEHICLE, null);
                                            }

                                        });
                                    });
                                });
                            }

                        });
                       
                    });
                }
            }

        }else
        {
            // Siege weapons are built at the CPU team's tent at the step's LEVEL, with no
            // equipment chain.
            var tent = COHelper.Get(CpuTeam, XItemTypes.Tent);
            Singleton<UnitManager>.Instance.StartProducingSiegeWeapon(CpuTeam, tent, true, step.LEVEL);
        }

    }
}
