using System;

namespace Docu_Generator.Hook
{
    /// <summary>
    /// The recorder: global hot keys and a screenshot per click into ScreenshotRepository.
    /// Seam: the events are complete; the hooks themselves come with the next issue (17).
    /// </summary>
    public static class Hook
    {
        public static event EventHandler RecordStarted;

        public static event EventHandler RecordStoped;

        public static event EventHandler RecordPaused;

        public static event EventHandler RecordContinued;

        public static event EventHandler AddAnnotationHotKeyClicked;

        public static event EventHandler WindowElevationModeChanged;

        /// <summary>
        /// True while the foreground window runs elevated, where the hooks see no input.
        /// </summary>
        public static bool IsCurrentWindowElevated { get; private set; }

        /// <summary>
        /// Drops every subscriber of the events.
        /// </summary>
        public static void ClearEvents()
        {
            RecordStarted = null;
            RecordStoped = null;
            RecordPaused = null;
            RecordContinued = null;
            AddAnnotationHotKeyClicked = null;
            WindowElevationModeChanged = null;
        }

        public static void StartHook()
        {
            throw new NotImplementedException("The recorder comes with issue 17.");
        }

        public static void StopHook()
        {
            throw new NotImplementedException("The recorder comes with issue 17.");
        }

        public static void SetPaused(bool isPaused)
        {
            throw new NotImplementedException("The recorder comes with issue 17.");
        }
    }
}
