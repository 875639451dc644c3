/*
 * Declares a character type that adds nothing to CharacterControl.
 */
using Mirror;
using UnityEngine;
using DG.Tweening;
using Random = UnityEngine.Random;

public class Armorer : CharacterControl
{
}
