/*
 * Enum sets for schedule entries: event kind, encounter style, arriving NPC type and task type;
 * each set's first member is its default.
 */
namespace Project.Data
{
    public enum ScheduleEncounterType
    {
        DirectAttack,
        DoorAmbush,
        DoorInfiltration
    }

    public enum ScheduleEventType
    {
        NPCArrival,
        FacilityTask,
        CreatureEncounter
    }

    public enum ScheduleNPCType
    {
        NormalPerson,
        Scientist,
        SkinwalkerDisguised
    }

    public enum ScheduleTaskType
    {
        Feeding,
        GeneratorFailure
    }
}
