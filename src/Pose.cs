/// <summary>
/// Upper-body pose index of the character Animator ("TopPose"). The numbers are those of
/// CharacterTopPose, so both name the same Animator states.
/// </summary>
public enum Pose
{
    Carry = (int)CharacterTopPose.Carry,
    Forge = (int)CharacterTopPose.Forge,
    RepairHammer = (int)CharacterTopPose.Repair,
    Horse = (int)CharacterTopPose.BringHorse,
    Hammer = (int)CharacterTopPose.HammerPose,
    Empty = (int)CharacterTopPose.Default
}
