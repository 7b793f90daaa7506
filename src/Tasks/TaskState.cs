/*
 * Task states; when a task resolves, campaign stats count only Completed and Failed.
 */
namespace Project.Tasks
{
    public enum TaskState
    {
        Inactive,
        Active,
        Completed,
        Failed
    }
}
