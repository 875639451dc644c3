/*
 * Declares a character type that adds nothing to CharacterControl.
 */
using Mirror;
using UnityEngine;
using UnityEngine.AI;

public class Blacksmith : CharacterControl
{
}
