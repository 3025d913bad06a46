// Stand-in for the Android SDK types that the Android head calls. These machines have no Android
// SDK or device; the activity runs on the console device in Emulator.cs.
using System;
using Android.OS;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Resource ids are the constants in the designer; there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void Create(Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}
