/*
 * Question categories; Personal is listed first, so it is the default value.
 */
namespace Project.Data
{
    public enum QuestionCategory
    {
        Personal,
        Family,
        Project,
        PastEvents
    }
}
