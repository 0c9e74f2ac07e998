using System.Globalization;
using System.Xml.Serialization;

namespace GameLauncherCore
{
    // A dotted version such as 1.0.12; invalid when empty or any part is not a number.
    public readonly struct VersionCode : IComparable<VersionCode>
    {
        private readonly int[] parts;

        private VersionCode(int[] parts)
        {
            this.parts = parts;
        }

        public bool IsValid => parts != null && parts.Length > 0;

        public static explicit operator VersionCode(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return default;
            string[] pieces = text.Trim().Split('.');
            int[] numbers = new int[pieces.Length];
            for (int i = 0; i < pieces.Length; i++)
                if (!int.TryParse(pieces[i], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i]))
                    return default;
            return new VersionCode(numbers);
        }

        public int CompareTo(VersionCode other)
        {
            if (!IsValid || !other.IsValid)
                return IsValid.CompareTo(other.IsValid);
            for (int i = 0; i < Math.Max(parts.Length, other.parts.Length); i++)
            {
                int a = i < parts.Length ? parts[i] : 0, b = i < other.parts.Length ? other.parts[i] : 0;
                if (a != b)
                    return a.CompareTo(b);
            }
            return 0;
        }

        public static bool operator <(VersionCode a, VersionCode b) => a.CompareTo(b) < 0;
        public static bool operator >(VersionCode a, VersionCode b) => a.CompareTo(b) > 0;

        public override string ToString() => IsValid ? string.Join(".", parts) : "";
    }

    public class VersionItem
    {
        [XmlAttribute] public string Path;
        [XmlAttribute] public long FileSize;
        [XmlAttribute] public string Md5Hash;
    }

    // The manifest VersionInfo.info: the project's Name (its version file is <Name>_version.data), its Version,
    // its Files (paths relative to the root and to the manifest's address) and the paths a patch leaves alone.
    public class VersionInfo
    {
        public string Name;
        public string Version;
        [XmlArrayItem("Path")] public List<string> IgnoredPaths = new List<string>();
        [XmlArrayItem("File")] public List<VersionItem> Files = new List<VersionItem>();

        public static VersionInfo Parse(string xml)
        {
            using var reader = new StringReader(xml);
            return (VersionInfo)new XmlSerializer(typeof(VersionInfo)).Deserialize(reader);
        }
    }
}
