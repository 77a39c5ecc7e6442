// Stand-in for Android.OS of the Android platform (no Android workload here): the members the
// app calls. The stand-in device reports API level 28.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}
