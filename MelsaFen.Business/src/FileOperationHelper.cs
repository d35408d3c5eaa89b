/*
 * Recursively copies a directory tree into a target folder, overwriting files that already exist
 * there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlServerCe;
using MelsaFen.Props;

namespace MelsaFen.Business
{
    public class FileOperationHelper
    {
        public static bool CopyGarnerixFiles(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                // A missing source counts as success with nothing copied. Files are copied before
                // subfolders, and a failing subfolder stops the walk at once. Any exception,
                // including a failed file copy, returns false, and files copied so far stay in
                // place.
                if (source.Exists)
                {
                    Directory.CreateDirectory(target.FullName);

                    //Copy each file into it’s new directory.
                    foreach (FileInfo fi in source.GetFiles())
                        fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                    //Copy each subdirectory using recursion.
                    foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                    {
                        DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                        if (!FileOperationHelper.CopyGarnerixFiles(diSourceSubDir, nextTargetSubDir))
                            return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
