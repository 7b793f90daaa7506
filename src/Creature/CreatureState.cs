/*
 * Names the states a creature can be in; Idle is the default.
 */
namespace Project.Creature
{
    public enum CreatureState
    {
        Idle,
        Chasing,
        Attacking,
        Neutralized,
        Hidden,
        Detected,
        Infiltrating,
        Investigating,
        HuntingStaff
    }
}
