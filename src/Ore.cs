/*
 * Ore item whose level picks its material; pouring is passed on to a child MeltedOre if one
 * exists.
 */
using UnityEngine;

public class Ore : ProductionGood
{
    [SerializeField] public bool isRaw;
    public int Amount = 1;
    public ResourceLevel Level;
    
    private MeltedOre _meltedOre;

    public override void Start()
    {
        base.Start();
        _meltedOre = transform.GetComponentInChildren<MeltedOre>();
    }

    public void Init(ResourceLevel level)
    {
        Level = level;
        // Levels are 1-based against the material array: level 1 uses index 0.
        GetComponent<MeshRenderer>().material = Singleton<SettingsHelper>.Instance.MatterMaterials[(int) Level - 1];
    }

    public void PouredDown()
    {
        if (_meltedOre != null)
            _meltedOre.OnPour();
    }

    public void OnEmpty()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs the base animation first, then pours.
    /// </summary>
    public override void TriggerAnimation(ParticleSystem particles = null)
    {
        base.TriggerAnimation(particles);
        PouredDown();
    }

    public void OnPut(CastleObject co)
    {
        // Looks up the MeltedOre again instead of using the cached one, and sets its mold level
        // from the castle object's level.
        GetComponentInChildren<MeltedOre>().SetMoldLevel(co.Level);
    }
}
