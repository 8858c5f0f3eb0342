// Stand-in for Android.Runtime (resource id fix-up and the binding attribute) and the framework's
// Android.Resource ids.
using System;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Resource ids are fixed constants here; there is nothing to update.</summary>
        public static void UpdateIdValues() { }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android
{
    public partial class Resource
    {
        public partial class Id
        {
            /// <summary>android.R.id.content: the root view of an activity's content.</summary>
            public const int Content = 16908290;
        }
    }
}
