/*
 * Carried good that also records an item type and level; Init sets both directly.
 */
using Mirror;
using UnityEngine;

public class Equipment : ProductionGood
{
    public XItemTypes Type;
    public int Level;
    [SerializeField] private Vector3 position;
    [SerializeField] private Vector3 rotation;
    [SerializeField] private Transform _inHandPose;
    public override void Start()
    {
        base.Start();
    }


    public void Give()
    {

    }

    /// <summary>
    /// No validation: any type and level are stored as given.
    /// </summary>
    public void Init(XItemTypes type, int level)
    {
        Type = type;
        Level = level;
    }
}
