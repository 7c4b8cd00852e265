using System;
using System.IO;

using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Helper.Utils
{
    public class Tools
    {
        /// <summary>
        /// Reports the process bitness, not the operating system's.
        /// </summary>
        public static bool Is64BitAppl
        {
            get { return IntPtr.Size == 8; }
        }

        /// <summary>
        /// True only for the fixed user/domain and user/machine pairs listed below. Names are
        /// upper-cased, so matching ignores case.
        /// </summary>
        public static bool IsMagic
        {
            get
            {
                if (((System.Environment.UserName.ToUpper() == "DEVUSER")
                     && (System.Environment.UserDomainName.ToUpper() == "DEVDOMAIN"))
                    || ((System.Environment.UserName.ToUpper() == "DEVUSER")
                        && (System.Environment.MachineName.ToUpper() == "DEVHOST1")))
                {
                    return true;
                }
                if ((System.Environment.UserName.ToUpper() == "DEVUSER") &&
                    (System.Environment.MachineName.ToUpper() == "DEVHOST2"))
                {
                    return true;
                }
                return ((System.Environment.UserName.ToUpper() == "DEVUSER2")
                        && (System.Environment.UserDomainName.ToUpper() == "CORPDOMAIN"));
            }
        }

        public static bool IsIxtatec
        {
            get { return System.Environment.UserDomainName.ToUpper() == "IXTATEC"; }
        }

        /// <summary>
        /// Requires the fixed domain and a machine name such as "SRV01TEST", which starts with SRV
        /// and ends with TEST.
        /// </summary>
        public static bool IsTESTSRV
        {
            get
            {
                if (System.Environment.UserDomainName.ToUpper() == "IXTATEC")
                {
                    string srv = System.Environment.MachineName.ToUpper();
                    return (srv.StartsWith("SRV") && (srv.EndsWith("TEST")));
                }
                return false;
            }
        }

        public static string AssemblyTitle
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute),
                    false);
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute) attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != string.Empty)
                    {
                        return titleAttribute.Title;
                    }
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe
                return Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().CodeBase);
            }
        }

        public static Version AssemblyVersion
        {
            get { return Assembly.GetEntryAssembly().GetName().Version; }
        }

        public static string AssemblyDescription
        {
            get
            {
                // Get all Description attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(
                    typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                // If there is a Description attribute, return its value
                return ((AssemblyDescriptionAttribute) attributes[0]).Description;
            }
        }

        public static string AssemblyProduct
        {
            get
            {
                // Get all Product attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute),
                    false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                // If there is a Product attribute, return its value
                return ((AssemblyProductAttribute) attributes[0]).Product;
            }
        }

        public static string AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(
                    typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute) attributes[0]).Copyright;
            }
        }

        public static string AssemblyCompany
        {
            get
            {
                // Get all Company attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(
                    typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                // If there is a Company attribute, return its value
                return ((AssemblyCompanyAttribute) attributes[0]).Company;
            }
        }

        public static string GetServiceAdress(string host, string typ, string key = "")
        {
            string Result = typ + "H";  // Initial-Wert
            try
            {
                int Port = 0;
                switch (Result[0])
                {
                    case 'H':
                    case 'h':
                        // http://localhost:9000/quavatorSystems
                        Port = 9000;
                        if (key.Length == 0)
                        {
                            Result = string.Format("http://{0}:{1}/quavatorSystems", host, Port.ToString());
                        }
                        else
                        {
                            Result = string.Format("http://{0}:{1}/quavatorSystems/{2}", host, Port.ToString(), key);
                        }
                        break;
                    case 'T':
                    case 't':
                        // net.tcp://localhost:8000/quavatorSystems
                        Port = 8000;
                        if (key.Length == 0)
                        {
                            Result = string.Format("net.tcp://{0}:{1}/quavatorSystems", host, Port.ToString());
                        }
                        else
                        {
                            Result = string.Format("net.tcp://{0}:{1}/quavatorSystems/{2}", host, Port.ToString(), key);
                        }
                        break;
                    case 'R':
                    case 'r':
                        // Rest
                        Port = 6666;
                        if (key.Length == 0)
                        {
                            Result = string.Format("http://{0}:{1}/quavatorRest", host, Port.ToString());
                        }
                        else
                        {
                            Result = string.Format("http://{0}:{1}/quavatorRest/{2}", host, Port.ToString(), key);
                        }
                        break;
                }
                return Result;
            }
            catch (Exception exe)
            {
                Result = "??? " + exe.Message;
            }
            return Result;
        }

        // End of Class
    }
}
