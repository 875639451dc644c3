/*
 * Feeds the parent Unit's Velocity into this Animator's MoveSpeed parameter every frame. Unit and
 * the Animator are found in Start, so Update relies on a Unit being present among the parents.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class CDummy : MonoBehaviour
{
    public Unit Unit;
    private Animator _animator;
    private Vector3 _prevPos;

    private void Start()
    {
        SetDefaults();
    }
    
    private void SetDefaults()
    {
        Unit = GetComponentInParent<Unit>();
        _animator = GetComponent<Animator>();
    }

    private void Update()
    {
        _prevPos = transform.position;

        if (_animator != null)
        {
            _animator.SetFloat("MoveSpeed", Unit.Velocity);
        }
    }
}
