/*
 * Holds one team's coin amount, keyed by team number.
 */
using UnityEngine;

[UnityEngine.SerializeField]
public class TeamEconomy
{
    [SerializeField]
    public int Team;
    [SerializeField]
    public float Coin;
}
