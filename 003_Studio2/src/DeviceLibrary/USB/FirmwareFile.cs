/*
 * Reads firmware file names of the form kind_version and picks the newest file of a kind in a
 * folder. TryRead returns null for any name that does not fit instead of throwing.
 */
using System.IO;
using System.Linq;
using DeviceLibrary.Models;

namespace DeviceLibrary.USB
{
    /// <summary>A firmware file of a folder, named "&lt;kind&gt;_&lt;major.minor.patch.build&gt;.bin".</summary>
    public class FirmwareFile
    {
        public string path { get; }
        public string kind { get; }
        public FirmwareVersion version { get; }

        private FirmwareFile(string path, string kind, FirmwareVersion version)
        {
            this.path = path;
            this.kind = kind;
            this.version = version;
        }

        public static FirmwareFile TryRead(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            int separator = name.LastIndexOf('_');
            if (separator <= 0)
                return null;
            try
            {
                return new FirmwareFile(path, name.Substring(0, separator), FirmwareVersion.Parse(name.Substring(separator + 1)));
            }
            catch (System.FormatException)
            {
                return null;
            }
            catch (System.OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// A missing folder gives null. Among the parsed files of exactly this kind, the highest
        /// version value wins, and null comes back if none match.
        /// </summary>
        public static FirmwareFile Latest(string folder, string kind) =>
            !Directory.Exists(folder) ? null
                : Directory.GetFiles(folder, "*.bin").Select(TryRead).Where(f => f != null && f.kind == kind).OrderByDescending(f => f.version.Value).FirstOrDefault();
    }
}
