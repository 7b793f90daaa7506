/*
 * Names the game's overall states; None, listed first, is the default value.
 */
namespace Project.Core
{
    public enum GameState
    {
        None,
        Initializing,
        ShiftActive,
        ShiftEnded,
        GameOver,
        Paused,
        Cutscene,
        MainMenu
    }
}
