namespace Project.Save
{
    /// <summary>
    /// Contract for objects that write their state into and read it back from save data.
    /// </summary>
    public interface ISaveable
    {
        string SaveID { get; }
        /// <summary>
        /// Populate writes and Restore reads the same SaveData type, so both sides must agree.
        /// </summary>
        void PopulateSaveData(SaveData saveData);
        void RestoreFromSaveData(SaveData saveData);
    }
}
