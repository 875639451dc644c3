/*
 * Declares a singleton class with no members.
 */
using Mirror;
using UnityEngine;

public class ScenarioModifier : Singleton<ScenarioModifier>
{
}
