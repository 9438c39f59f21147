// Stands in for Android: the Intent.FLAG_ACTIVITY_* flags.
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ReorderToFront = 0x00020000,
        NoAnimation = 0x00010000,
        TaskOnHome = 0x00004000,
    }
}
