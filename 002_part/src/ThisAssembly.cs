/*
 * Exposes source-control build metadata as compile-time constants nested under ThisAssembly.Git.
 * Disabling warning 1591 silences missing-XML-comment warnings for these public members.
 */
#pragma warning disable 1591

internal class ThisAssembly
{
    public class Git
    {
        /// <summary>
        /// Because these are const, referencing assemblies copy the values in at compile time.
        /// </summary>
        public const bool IsDirty = false;
        /// <summary>
        /// Holds the same value as IsDirty, as text.
        /// </summary>
        public const string IsDirtyString = "false";
        public const string Branch = "release-4.0.0-sr4";
        public const string Commit = "4356c673";
        public const string Sha = "4356c6736ab36c6124435bea7d1eaf7db6f704f7";
        public const string Commits = "166";
        public const string Tag = "release-4.0.0-sr4";
        public const string BaseTag = "release-4.0.0-sr4";
        public class BaseVersion
        {
            public const string Major = "4";
            public const string Minor = "0";
            public const string Patch = "0";
        }
        public class SemVer
        {
            public const string Major = "4";
            public const string Minor = "0";
            /// <summary>
            /// SemVer.Patch equals the Commits count, not BaseVersion.Patch.
            /// </summary>
            public const string Patch = "166";
            public const string Label = "";
            public const string DashLabel = "";
            public const string Source = "File";
        }
    }
}
