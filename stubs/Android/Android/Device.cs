// Stands in for Android: the device itself (its storage folder and the installed app's assemblies).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace Android
{
    internal static class Device
    {
        static readonly object gate = new object();
        static List<Assembly> appAssemblies;

        internal static string Root
        {
            get
            {
                string dir = System.Environment.GetEnvironmentVariable("ZALRODEX_DEVICE_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".zalrodex", "device");
                return dir;
            }
        }

        internal static Java.IO.File Dir(string relative)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        // The installed app: the assemblies of the output folder built against Mono.Android (found without loading the others).
        internal static IReadOnlyList<Assembly> AppAssemblies
        {
            get
            {
                lock (gate)
                {
                    if (appAssemblies != null) return appAssemblies;
                    string me = typeof(Device).Assembly.GetName().Name;
                    appAssemblies = new List<Assembly>();
                    foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    {
                        try
                        {
                            using (var pe = new PEReader(File.OpenRead(dll)))
                            {
                                if (!pe.HasMetadata) continue;
                                MetadataReader md = pe.GetMetadataReader();
                                if (md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == me))
                                    appAssemblies.Add(Assembly.Load(md.GetAssemblyDefinition().GetAssemblyName()));
                            }
                        }
                        catch (BadImageFormatException) { }
                    }
                    return appAssemblies;
                }
            }
        }

        static List<Type> appTypes;

        internal static IReadOnlyList<Type> AppTypes
        {
            get
            {
                lock (gate) return appTypes ??= AppAssemblies.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } }).ToList();
            }
        }

        static string packageName;

        // The package named by the app's AndroidManifest.xml.
        internal static string PackageName => packageName ??= System.Xml.Linq.XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root.Attribute("package").Value;
    }
}
