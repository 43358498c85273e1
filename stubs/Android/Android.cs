// Stand-in for the Android types that MainActivity names (there is no Android workload or device
// here): the activity attribute, the configuration flags, the saved-state bundle and the process.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Process
    {
        public static int MyPid()
        {
            return Environment.ProcessId;
        }

        public static void KillProcess(int intPid)
        {
            System.Diagnostics.Process.GetProcessById(intPid).Kill();
        }
    }
}
