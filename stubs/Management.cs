// Stand-in for System.Management (WMI), which throws NotImplementedException under Mono. It holds
// only what GalroNix's licence fingerprint reads: the one instance of Win32_BIOS, with the values
// that Linux exposes in /sys/class/dmi/id, and no instance where that folder is missing.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    class ManagementClass
    {
        private const string Dmi = "/sys/class/dmi/id";

        private static readonly Dictionary<string, string> BiosFiles = new Dictionary<string, string>
        {
            { "Manufacturer", "bios_vendor" },
            { "SMBIOSBIOSVersion", "bios_version" },
            { "SerialNumber", "product_serial" },
            { "ReleaseDate", "bios_date" },
            { "Version", "bios_release" }
        };

        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementObject>();
            if (path == "Win32_BIOS" && Directory.Exists(Dmi))
            {
                var properties = new Dictionary<string, object>();
                foreach (KeyValuePair<string, string> file in BiosFiles)
                {
                    try
                    {
                        properties[file.Key] = File.ReadAllText(Path.Combine(Dmi, file.Value)).Trim();
                    }
                    catch (Exception)
                    {
                        // Missing, or readable by root only: WMI gives such a property no value.
                    }
                }
                instances.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(instances);
        }
    }

    class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }

    class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                properties.TryGetValue(propertyName, out value);
                return value;
            }
        }
    }
}
