// Stand-in for the Java types that 003 names: java.io.File and java.util.UUID.
namespace Java.IO
{
    public class File
    {
        /// <summary>
        /// GetFullPath also resolves "..", which Java's getAbsolutePath keeps.
        /// </summary>
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Util
{
    public class UUID
    {
        readonly System.Guid value;
        UUID(System.Guid value) { this.value = value; }
        public static UUID FromString(string name) => new UUID(System.Guid.Parse(name));
        public override string ToString() => value.ToString();
    }
}
