// Stand-in for the Unity engine: SystemInfo (machine values where known, graphics ones as constants), DeviceType, NPOTSupport.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3,
    }

    public enum NPOTSupport
    {
        None = 0,
        Restricted = 1,
        Full = 2,
    }

    /// <summary>No graphics device exists: its values are plausible constants; the machine values are read.</summary>
    public static class SystemInfo
    {
        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        public static string processorType
        {
            get
            {
                try
                {
                    // Only Linux yields a name here, from /proc/cpuinfo; elsewhere this gives the
                    // architecture, such as X64, where Unity names the processor.
                    foreach (string line in File.ReadLines("/proc/cpuinfo"))
                    {
                        if (line.StartsWith("model name", StringComparison.Ordinal))
                        {
                            return line.Substring(line.IndexOf(':') + 1).Trim();
                        }
                    }
                }
                catch (Exception)
                {
                    // Not Linux: the architecture name will do.
                }
                return RuntimeInformation.ProcessArchitecture.ToString();
            }
        }

        /// <summary>In megabytes.</summary>
        public static int systemMemorySize
        {
            // This is the memory .NET lets its GC use, which a container limit can lower, not the
            // installed RAM that Unity reports.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            get { return "PC"; }
        }

        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }

        public static string deviceUniqueIdentifier
        {
            get
            {
                // A SHA-1 of machine and user name as 40 hex digits; Unity derives it from the
                // hardware instead.
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string graphicsDeviceName
        {
            get { return "Stand-in Graphics Device"; }
        }

        public static string graphicsDeviceVendor
        {
            get { return "Stand-in"; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "OpenGL 2.1 [stand-in]"; }
        }

        public static int graphicsDeviceID
        {
            get { return 0; }
        }

        public static int graphicsDeviceVendorID
        {
            get { return 0; }
        }

        public static int graphicsMemorySize
        {
            get { return 512; }
        }

        /// <summary>-1: unknown, as Unity reports it on most devices.</summary>
        public static int graphicsPixelFillrate
        {
            get { return -1; }
        }

        public static int graphicsShaderLevel
        {
            get { return 30; }
        }

        public static NPOTSupport npotSupport
        {
            get { return NPOTSupport.Full; }
        }

        public static int supportedRenderTargetCount
        {
            get { return 4; }
        }

        public static bool supports3DTextures
        {
            get { return true; }
        }

        public static bool supportsAccelerometer
        {
            get { return false; }
        }

        public static bool supportsComputeShaders
        {
            get { return false; }
        }

        public static bool supportsGyroscope
        {
            get { return false; }
        }

        public static bool supportsImageEffects
        {
            get { return true; }
        }

        public static bool supportsInstancing
        {
            get { return false; }
        }

        public static bool supportsLocationService
        {
            get { return false; }
        }

        public static bool supportsRenderTextures
        {
            get { return true; }
        }

        public static bool supportsRenderToCubemap
        {
            get { return true; }
        }

        public static bool supportsShadows
        {
            get { return true; }
        }

        public static bool supportsVibration
        {
            get { return false; }
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            // This gives true for every format and ignores the argument; Unity gives false for
            // formats the device cannot render to.
            return true;
        }
    }
}
