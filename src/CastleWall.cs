/*
 * Turns a wall into physics debris on Explode and restores its look on Repair. Explode hides the
 * mesh of the child wallcontainer and spawns the particle prefab under the wall. It then frees
 * each child Rigidbody and pushes it outward, and two coroutines turn off capsule colliders after
 * one second and destroy the debris after five. Repair shows the mesh again and removes the
 * spawned particle object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CastleWall : MonoBehaviour
{
    public Castle GameCastle;
    public bool Attackable;
    public bool Destroyable;
    public string AssetId;
    public bool IsExploded;
    public GameObject Partic;
    public List<GameObject> DestroyList;
    public wallcontainer Mesh;
    public GameObject LastPartic;
    public bool ForTutorial;

    void Awake()
    {
        // A fresh GUID is made per instance, so walls instantiated from one prefab still get
        // distinct ids.
        this.AssetId = System.Guid.NewGuid().ToString();
    }

    public void SetCastle(Castle castle)
    {
        this.GameCastle = castle;
    }

    [ContextMenu("TEST WALL")]
    public void Explode()
    {
        this.IsExploded = true;
        this.Mesh = GetComponentInChildren<wallcontainer>();
        this.Mesh.GetComponent<MeshRenderer>().enabled = false;
        // Without a particle prefab the wall is only hidden: no debris is freed, pushed or
        // removed.
        if (Partic == null) return;

        LastPartic = Instantiate(this.Partic, this.transform);
        LastPartic.SetActive(true);
        var rigidbodies = GetComponentsInChildren<Rigidbody>().ToList();
        foreach (var rb in rigidbodies)
        {
            rb.isKinematic = false;
            // Force 700 comes from the wall's own position with radius 6, so pieces farther than 6
            // units from it get no push.
            rb.AddExplosionForce(700f, transform.position, 6f);
            StartCoroutine(RemoveCollider(rb.gameObject));
        }

        StartCoroutine(DestroyObjects(rigidbodies));
    }
    public void Repair()
    {
        // Looks the mesh up when it is still unset, as happens when Explode never ran.
        if (this.Mesh == null) this.Mesh = GetComponentInChildren<wallcontainer>();

        this.IsExploded = false;
        this.Mesh.GetComponent<MeshRenderer>().enabled = true;
        Destroy(LastPartic);
    }

    IEnumerator RemoveCollider(GameObject o)
    {
        yield return new WaitForSeconds(1);
        if (o != null)
        {
            var col = o.GetComponent<CapsuleCollider>();
            if (col != null)
            {
                col.enabled = false;
            }
        }
    }
    IEnumerator DestroyObjects(List<Rigidbody> objects)
    {
        yield return new WaitForSeconds(5);
        foreach (var o in objects)
        {
            if (o != null && o.gameObject != null)
            {
                Destroy(o.gameObject);
            }
        }
    }
}
