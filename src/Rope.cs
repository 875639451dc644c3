/*
 * Adds no members of its own; behaves as a plain ProductionGood.
 */
using UnityEngine;

public class Rope : ProductionGood
{
}
