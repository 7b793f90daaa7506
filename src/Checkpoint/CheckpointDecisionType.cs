/*
 * Checkpoint verdict options; None comes first, so it is the default value.
 */
namespace Project.Checkpoint
{
    public enum CheckpointDecisionType
    {
        None,
        Allow,
        Dismiss,
        Shoot
    }
}
