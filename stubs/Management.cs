// Stand-in for the WMI query of System.Management (Mono has the types but throws NotImplementedException):
// answers "SELECT Caption, OSArchitecture FROM Win32_OperatingSystem" from /etc/os-release. Built on Linux only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// The query is ignored: Get answers with the same single operating-system object whatever
        /// is asked, unlike System.Management, which runs the given WMI query.
        /// </summary>
        public ManagementObjectSearcher(string query)
        {
        }

        public ManagementObjectCollection Get()
        {
            string caption = Environment.OSVersion.ToString();
            if (File.Exists("/etc/os-release"))
                foreach (string line in File.ReadAllLines("/etc/os-release"))
                    if (line.StartsWith("PRETTY_NAME="))
                        caption = line.Substring(12).Trim('"');
            ManagementObject os = new ManagementObject();
            os.properties["Caption"] = caption;
            os.properties["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            return new ManagementObjectCollection { os };
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObject : IDisposable
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName] { get { return properties[propertyName]; } }

        public void Dispose()
        {
        }
    }
}
