/*
 * NPC states; Idle is listed first, so an unset NPCState reads Idle.
 */
namespace Project.NPC
{
    public enum NPCState
    {
        Idle,
        MovingToCheckpoint,
        WaitingAtBooth,
        PassingThrough,
        LeavingFacility,
        Neutralized
    }
}
