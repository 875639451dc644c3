/*
 * On entering an attack state, picks a random AttackType below the number of controller clips
 * whose names contain "Attack". On exit, notifies a child CCavalry when there is one.
 */
using UnityEngine;
using System.Linq;

public class SwordAttack : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        int attackClipCount = animator.runtimeAnimatorController.animationClips.ToList().FindAll(x => x.name.Contains("Attack", System.StringComparison.CurrentCultureIgnoreCase)).Count;
        // The integer Random.Range excludes its upper bound, so 3 attack clips give 0, 1 or 2, and
        // no clips give 0.
        int index = Random.Range(0, attackClipCount);
        animator.SetInteger("AttackType", index);
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator.GetComponentInChildren<CCavalry>() != null)
            animator.GetComponentInChildren<CCavalry>().ExitAttackState();
    }
}
