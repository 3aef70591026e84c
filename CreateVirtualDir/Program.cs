/*
 * Creates an IIS virtual directory under the first web site's root through the metabase, taking
 * its name and physical path from the command line. It exits with a code telling which stage was
 * reached.
 */
using System;
using System.DirectoryServices;

namespace CreateVirtualDir
{
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			// With fewer than two arguments nothing is created and the exit code is 0.
			if( args.Length < 2 ) return 0;

			string vDirName = args[0];
			string physicalRoot = args[1];

			return CreateVDir(@"IIS://Localhost/W3SVC/1/Root", vDirName, physicalRoot);
		}

		

		private static int CreateVDir(string metabasePath, string vDirName, string physicalPath)
		{
			// Failure codes mark the stage: -1 binding the root, -2 adding the child, -3 setting
			// properties or committing, and 1 on success.
			int returnCode = -1;
			try 
			{
				returnCode = -1;
				DirectoryEntry root = new DirectoryEntry(metabasePath);
				string schemaClassName = root.SchemaClassName;

				returnCode = -2;
				DirectoryEntries vdirs = root.Children;
				DirectoryEntry newVDir = vdirs.Add(vDirName, schemaClassName.Replace("Service","VirtualDir"));
			
				returnCode = -3;
				newVDir.Properties["Path"][0] = physicalPath;

				newVDir.Properties["AccessScript"][0] = true;
				newVDir.Properties["AppFriendlyName"][0] = vDirName;
				newVDir.Properties["AppIsolated"][0] = "2";
				newVDir.Properties["AppRoot"][0] = "/LM" + metabasePath.Substring( metabasePath.IndexOf("/", "IIS://".Length) ) + "/" + vDirName;
				newVDir.Properties["AuthAnonymous"][0] = "true";
				newVDir.Properties["AuthNTLM"][0] = "true";
				newVDir.Properties["DefaultDoc"][0] = "default.aspx";
				
				// Property changes are staged locally until this commit.
				newVDir.CommitChanges();
				returnCode = 1;
			}
			catch(Exception) 
			{
			}

			return returnCode;
		}

	}
}
