// Stands in for InstallUtil: hands the /NAME=value arguments to InstallActions in an
// InstallContext, then calls Install and Commit, or Rollback after a failure.
using System;
using System.Collections;
using System.Configuration.Install;
using ValroDex.Trip.Mgr.Install;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            InstallContext context = new InstallContext();

            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                if (arg.StartsWith("/") && equals > 1)
                    context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
            }

            InstallActions installer = new InstallActions();
            installer.Context = context;
            Hashtable state = new Hashtable();

            try
            {
                installer.Install(state);
                installer.Commit(state);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                installer.Rollback(state);
                return 1;
            }

            Console.WriteLine("Install completed.");
            return 0;
        }
    }
}
