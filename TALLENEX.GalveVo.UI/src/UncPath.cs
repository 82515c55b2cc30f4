/*
 * Converts a path on a mapped network drive to its UNC form by asking Windows for the drive's
 * remote name and appending the rest of the path. Any other path is returned unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace TALLENEX.GalveVo.UI
{
    public static class UncPath
    {
        /// <summary>
        /// Windows networking call that writes the remote name of a local device such as "Z:" into
        /// remoteName. It takes the buffer size through length and returns zero on success.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName,
                                            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        /// <summary>
        /// Retrieves the UNC path of a mapped drive.
        /// </summary>
        public static string GetUncPath(string originalPath)
        {
            
            // The 512-character capacity is passed by ref as the largest name WNetGetConnection
            // may write.
            StringBuilder sb = new StringBuilder(512);
            var size = sb.Capacity;

            // look for the {LETTER}: combination ...
            if (originalPath.Length > 2 && originalPath[1] == ':')
            {
                // don't use char.IsLetter here - as that can be misleading
                // the only valid drive letters are a-z && A-Z.
                var c = originalPath[0];
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z')
                {
                    // Only the drive part, such as "Z:", is looked up. A bare "Z:" never reaches
                    // this call, because the length must be greater than 2.
                    int error = WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);
                    if (error == 0)
                    {
                        var dir = new DirectoryInfo(originalPath);

                        // Example: "Z:\data\in.txt" with Z: mapped to \\host\share. GetPathRoot
                        // gives "Z:\" (3 chars), so path becomes "data\in.txt" and the result is
                        // "\\host\share\data\in.txt".
                        var path = Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath).Length);
                        return Path.Combine(sb.ToString().TrimEnd(), path);
                    }
                }
            }
            
            // UNC and relative paths land here, as do local or unmapped drives, for which
            // WNetGetConnection returns a nonzero error.
            return originalPath;
        }
    }
}
