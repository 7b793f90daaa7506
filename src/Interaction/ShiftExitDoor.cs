using UnityEngine;
using Project.Core;
using Project.Data;
using Project.Player;

namespace Project.Interaction
{
    /// <summary>
    /// The booth's exit door: entering the booth is free, but leaving it before the shift ends is not.
    /// Before the shift's end time the door stays shut with a prompt showing the end time; once the
    /// time's up the same door ends the shift.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class ShiftExitDoor : MonoBehaviour, IInteractable
    {
        [SerializeField] private string endShiftPrompt = "E - END SHIFT";
        [SerializeField] private string shiftEndNotice = "SHIFT TIME IS UP — End your shift at the booth exit door";

        private GUIStyle noticeStyle;

        private static DayManager Day =>
            GameManager.Instance == null ? null : GameManager.Instance.DayManager;

        /// <summary>
        /// Stays interactable for the whole shift so the end-time prompt shows. Interact itself
        /// refuses before time is up.
        /// </summary>
        public bool CanInteract => Day != null && Day.IsShiftActive;

        public string GetInteractionPrompt()
        {
            DayManager day = Day;
            if (day == null || !day.IsShiftActive)
                return string.Empty;
            if (day.IsShiftTimeOver)
                return endShiftPrompt;

            // D2 pads to two digits, so 7 and 5 become "07:05". "09:00" is used when there is no
            // shift config.
            string endTime = GameManager.Instance.ShiftConfig != null
                ? $"{GameManager.Instance.ShiftConfig.EndHour:D2}:{GameManager.Instance.ShiftConfig.EndMinute:D2}"
                : "09:00";
            return $"<color=#aaaaaa>Shift ends at {endTime}. No early leave.</color>";
        }

        public void Interact(GameObject interactor)
        {
            DayManager day = Day;
            if (day == null || !day.IsShiftTimeOver)
                return;
            GameManager.Instance.EndShift();
        }

        /// <summary>
        /// Once time is up a pulsing notice is shown near the top of the screen, pointing the player
        /// to the exit door.
        /// </summary>
        private void OnGUI()
        {
            DayManager day = Day;
            // Hidden whenever gameplay input is not allowed.
            if (day == null || !day.IsShiftTimeOver || !GameManager.IsGameplayInputAllowed)
                return;

            if (noticeStyle == null)
            {
                // Created inside OnGUI because GUI.skin is only usable there.
                noticeStyle = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = 18,
                    fontStyle = FontStyle.Bold,
                    richText = true,
                };
            }
            // Alternates colour every 0.5 s of unscaled time, so the pulse continues while
            // timeScale is 0.
            bool pulse = Mathf.FloorToInt(Time.unscaledTime * 2f) % 2 == 0;
            noticeStyle.normal.textColor = pulse
                ? new Color(1f, 0.85f, 0.3f)
                : new Color(1f, 0.6f, 0.15f);

            // A full-width band 32 px tall, placed 12% down from the top of the screen.
            GUI.Label(new Rect(0f, Screen.height * 0.12f, Screen.width, 32f), shiftEndNotice, noticeStyle);
        }
    }
}
