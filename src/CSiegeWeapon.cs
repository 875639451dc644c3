/*
 * Siege unit visuals built on the base minion. It registers as SiegeWeapon, sets the minion's top
 * Bezier point to 4 and hooks the ghost-state event. Ghost mode turns every mesh slot transparent
 * and disables colliders, and leaving ghost mode restores an opaque material and the colliders.
 * Attack sounds follow the minion's level, wheels face the target each frame, equipment is
 * ignored, and death swaps the meshes for an exploding body.
 */
using UnityEngine;

public class CSiegeWeapon : CMinion
{
    [SerializeField] Material[] mats;
    [SerializeField] MeshRenderer[] meshes;

    [SerializeField] public ParticleSystem ExplosionParticles;

    [SerializeField] private GameObject[] _wheels;

    public GameObject ExplodeBody;

    public override void Awake()
    {
        base.Awake();
        Minion = GetComponentInParent<Minion>();
        Minion.SetCMinion(this);
    }

    public override void Start()
    {
		base.Start();
        SetDefaults();
        // Takes the first ParticleSystem found on this object or its children, replacing any value
        // set in the Inspector.
        ExplosionParticles = GetComponentInChildren<ParticleSystem>();
    }

    public override void SetDefaults()
    {
        base.SetDefaults();
        Type = MinionTypes.SiegeWeapon;
        Minion.TopBezierPoint = 4;
        // Assignment with = replaces any handler already on OnGhostStateChanged rather than adding
        // to it.
        Minion.Events.OnGhostStateChanged = b =>
        {
            SetMaterial(b);
        };
    }

    public override void PlayAttackSFX()
    {
        AudioKey key;
        // Levels 0, 1 and 2 pick the catapult, cannonball and mortar sounds; any other level falls
        // back to the catapult.
        switch (Minion.Level)
        {
            case 0: key = AudioKey.CatapultAttack; break;
            case 1: key = AudioKey.CannonballAttack; break;
            case 2: key = AudioKey.MortarballAttack; break;
            default: key = AudioKey.CatapultAttack; break;
        }

        Singleton<AudioManager>.Instance.PlayWarSFX(key, _audioSource);
    }

    public override void Update()
    {
        base.Update();

        if (_wheels != null && Minion != null && Minion.Target != null)
        {
            // After the base movement update, every wheel turns to face the minion's target.
            foreach (var wheel in _wheels)
            {
                wheel.transform.LookAt(Minion.Target);
            }
        }
    }

    public override void Equip(XEquipment item)
    {
    }

    /// <summary>
    /// Only the last mesh's material count survives; SetMaterial sizes the array again for each mesh.
    /// </summary>
    private void GetAllChildMaterials()
    {
        for (int i = 0; i < meshes.Length; i++)
        {
            mats = new Material[meshes[i].materials.Length];
        }
    }

    public void SetMaterial(bool isGhostModeOn)
    {
        GetAllChildMaterials();
        // Box colliders under the parent and colliders on this object and its parents are switched
        // together, so a ghost leaves none of these enabled.
        var colliders = transform.parent.GetComponentsInChildren<BoxCollider>();
        var allCols = GetComponentsInParent<Collider>();

        if (isGhostModeOn)
        {
            foreach (var col in colliders)
            {
                col.enabled = false;
            }
            foreach (var col in allCols)
            {
                col.enabled = false;
            }
            for (int i = 0; i < meshes.Length; i++)
            {
                // Each mesh keeps its own number of material slots.
                mats = new Material[meshes[i].materials.Length];
                for (int m = 0; m < mats.Length; m++)
                {
                    mats[m] = Singleton<SettingsHelper>.Instance.TransparentMaterial;
                }
                // Assigning a new array replaces all of the mesh's slots at once, each holding the
                // same transparent material.
                meshes[i].materials = mats;
            }
            return;
        }

        foreach (var col in colliders)
        {
            col.enabled = true;
        }
        foreach (var col in allCols)
        {
            col.enabled = true;
        }
        for (int i = 0; i < meshes.Length; i++)
        {
            // Restoring puts one opaque material in every slot, not the mesh's earlier materials.
            mats = new Material[meshes[i].materials.Length];
            for (int m = 0; m < mats.Length; m++)
            {
                mats[m] = Singleton<SettingsHelper>.Instance.OpaqueMaterial;
            }
            meshes[i].materials = mats;

        }
    }

    [ContextMenu("test")]
    public void Test()
    {
        // Editor context-menu test of the exploding death.
        Die(true);
    }


    public override void Die(bool explode)
    {
        Animator.SetBool("Attack", false);
        Animator.SetTrigger("IsDead");

        // The explode flag plays no part here, because every death breaks apart. Renderer
        // components are destroyed rather than disabled, so the original meshes do not return;
        // ExplodeBody is shown in their place, and child rigidbodies are pushed out with force 200
        // within radius 2.
        foreach (var smr in GetComponentsInChildren<MeshRenderer>()) Destroy(smr);
        foreach (var smr in GetComponentsInChildren<SkinnedMeshRenderer>()) Destroy(smr);

        ExplodeBody.gameObject.SetActive(true);

        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach (var rb in rigidbodies)
        {
            rb.AddExplosionForce(200, transform.position, 2f);
        }


        IsActive = false;
    }
}
