/*
 * Removes the virtual directory named by the first argument from the root of IIS site 1 on the
 * local machine and reports the result as the exit code: 0 when no argument is given, -1 when
 * deletion fails and 1 on success.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace DeleteVirtualDir
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            
            if(args.Length < 1 )
            {
                return 0;
            }
            string vDirName = args[0];

            if(!DeleteVDir("IIS://Localhost/W3SVC/1/Root", vDirName))
            {
                return -1;
            }

            return 1;
        }


        private static bool DeleteVDir(string metabasePath, string vDirName)
        {
            try
            {
                DirectoryEntry rootDir = new DirectoryEntry(metabasePath);

                string className = rootDir.SchemaClassName;

                DirectoryEntries parentColl = rootDir.Children;

                // The child's schema class is the root's class with "Service" replaced by
                // "VirtualDir"; a class name without "Service" is searched for unchanged.
                DirectoryEntry deletedEntry = parentColl.Find(vDirName,
                    className.Replace("Service", "VirtualDir")
                );

                if (deletedEntry == null)
                    return false;

                parentColl.Remove(deletedEntry);
            }
            catch (Exception)
            {
                // Any exception from binding, lookup or removal becomes false, which Main turns
                // into -1.
                return false;
            }
            return true;
        }

    }
}
