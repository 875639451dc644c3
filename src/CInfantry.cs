/*
 * Foot soldier that marks its type as Infantry and picks a sword swing sound to match the
 * animation currently playing.
 */
using UnityEngine;

public class CInfantry : CMinion
{
    public override void Start()
    {
        base.Start();
        SetDefaults();
    }

    public override void SetDefaults()
    {
        base.SetDefaults();
        Type = MinionTypes.Infantry;
    }

    public override void Attack()
    {
        base.Attack();
    }

    public override void StartAttack()
    {
        base.StartAttack();
    }

    public override void EndAttack()
    {
        base.EndAttack();
    }

    public override void PlayAttackSFX()
    {
        AudioKey key;
        // AttackType values 0, 1 and 2 map to the three swing sounds. Any other value, for example
        // 5, falls back to the second sound, which is the one cavalry uses.
        switch (Animator.GetInteger("AttackType"))
        {
            case 0: key = AudioKey.SwordAttack1; break;
            case 1: key = AudioKey.SwordAttack2; break;
            case 2: key = AudioKey.SwordAttack3; break;
            default: key = AudioKey.SwordAttack2; break;
        }

        Singleton<AudioManager>.Instance.PlayWarSFX(key, _audioSource);
    }
}
