/*
 * Inherits all movement, carrying and interaction behaviour from CharacterControl unchanged.
 */
using DG.Tweening;
using UnityEngine;
using Mirror;

public class Engineer : CharacterControl
{


}
