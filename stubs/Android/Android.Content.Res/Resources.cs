// Stands in for Android: android.content.res.Resources, reading the app's Resources/ folder by the ids of its Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        Dictionary<string, string> strings;

        // The app's nested Resource.<kind> class (Layout, Id, String, Style).
        static IEnumerable<Type> Kind(string kind) => Device.AppTypes.Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource");

        static IEnumerable<FieldInfo> Fields(string kind) => Kind(kind).SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Where(f => f.FieldType == typeof(int));

        internal static string Name(string kind, int id) =>
            Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));

        internal static int Id(string kind, string name) =>
            (int?)Fields(kind).FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? throw new NotFoundException("Resource " + kind + "/" + name);

        internal static string File(string relative)
        {
            string dir = Kind("Layout").Concat(Kind("String")).Select(t => Path.GetDirectoryName(t.Assembly.Location)).FirstOrDefault() ?? AppContext.BaseDirectory;
            return Path.Combine(dir, "Resources", relative);
        }

        public string GetString(int id)
        {
            if (strings == null)
                strings = XDocument.Load(File("values/strings.xml")).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
            string name = Name("String", id);
            return strings.TryGetValue(name, out string s) ? s : throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        // Android's %1$s / %s formats, applied as String.format does.
        public string GetString(int id, params object[] formatArgs)
        {
            int next = 0;
            // Only %s, %d and their numbered forms are replaced; other specifiers such as %% or
            // %.2f are left as written, where Android's String.format would apply them.
            return Regex.Replace(GetString(id), @"%(?:(\d+)\$)?[sd]", m => Convert.ToString(formatArgs[m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++]));
        }

        public class NotFoundException : Android.Util.AndroidRuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
