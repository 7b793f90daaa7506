namespace Project.UV
{
    /// <summary>
    /// Contract for objects that can be revealed under UV light.
    /// </summary>
    public interface IUVDetectable
    {
        /// <summary>
        /// A trace flag separate from IsRevealed, so the two can differ.
        /// </summary>
        bool HasActiveTrace { get; }
        bool IsRevealed { get; }
        void Illuminate(float intensity);
    }
}
