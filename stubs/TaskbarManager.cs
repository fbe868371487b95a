// Stand-in for the Windows API Code Pack's taskbar (Microsoft.WindowsAPICodePack.Taskbar), which no
// registry here serves. The Windows taskbar is part of the host: this holds only the members that
// MainWindow calls, and with no taskbar here they show nothing.
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState
    {
        NoProgress,
        Indeterminate,
        Normal
    }

    public class TaskbarManager
    {
        public static bool IsPlatformSupported
        {
            get { return true; }
        }

        public static TaskbarManager Instance { get; } = new TaskbarManager();

        public void SetProgressState(TaskbarProgressBarState state)
        {
        }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
        }
    }
}
