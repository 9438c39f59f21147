// Stands in for Android: Android.Runtime.GeneratedEnumAttribute (marks a binding parameter whose int became an enum).
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}
