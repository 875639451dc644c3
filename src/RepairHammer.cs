/*
 * Hammer whose trigger plays the given particle system and whose revoke stops it.
 */
using UnityEngine;

public class RepairHammer : ProductionGood
{

    public override void Start()
    {
        base.Start();
    }

    private void Update()
    {
       
    }


    public override void TriggerAnimation(ParticleSystem particles )
    {
        base.TriggerAnimation();
        RepairHammerHit(particles);

    }

    public override void TriggerRevoke(ParticleSystem particles)
    {
        // The base is called with no argument, so its null-checked Stop does nothing; the
        // particles are stopped below, and a null system throws there.
        base.TriggerRevoke();
        DetachRepairParticles(particles);
    }

    public void DetachRepairParticles(ParticleSystem ps)
    {
        ps.Stop();
    }

    public void RepairHammerHit(ParticleSystem ps)
    {

        ps.Play();
    }
}
