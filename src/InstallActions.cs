/*
 * An installer run during setup reads the TARGETDIR parameter into a backslash-terminated path,
 * then registers a TCP port entry in the Windows services file before the base installer runs.
 * Install calls LoadParameters first, so a missing TARGETDIR aborts before the services file is
 * touched. The services-file helper scans existing lines for the service name and appends a
 * formatted entry only when none is found, keeping a .old copy of the previous file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace ValroDex.Trip.Mgr.Install
{
    [RunInstaller(true)]
    public partial class InstallActions : Installer
    {
        private string installdir;
        private string mmcpath;

        public InstallActions()
        {
            InitializeComponent();
        }

        public InstallActions(IContainer container)
        {
            container.Add(this);

            InitializeComponent();
        }

        /// <summary>
        /// Checks the current Windows account against the built-in Administrators role.
        /// </summary>
        private bool IsAdministrator()
        {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            WindowsPrincipal wp = new WindowsPrincipal(id);
            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Throws if setup did not pass TARGETDIR; otherwise stores it with a trailing backslash,
        /// so C:\App becomes C:\App\.
        /// </summary>
        void LoadParameters()
        {
            if (!Context.Parameters.ContainsKey("TARGETDIR"))
                throw new Exception("TARGETDIR parameter is missing.");

            installdir = Context.Parameters["TARGETDIR"];

            if (!installdir.EndsWith("\\"))
                installdir += "\\";
        }

        public override void Install(IDictionary stateSaver)
        {
            LoadParameters();

            ServicesFile.Add("pctdbs", 23457, "tcp", "TRIP client access");
            // Runs after the services entry is written, so the base installer proceeds only once
            // that step has not thrown.
            base.Install(stateSaver);
        }

    }

    public class ServicesFile
    {
        public static void Add(string servicename, int port, string protocol, string comment)
        {
            string windir = Environment.GetEnvironmentVariable("windir");

            // Built from the windir variable, so C:\Windows gives
            // C:\Windows\System32\drivers\etc\services.
            string filename = windir + @"\System32\drivers\etc\services";

            if (!File.Exists(filename))
                throw new Exception("Unable to locate services file - cannot configure pctdbs port!");

            bool found = false;

            string[] lines = File.ReadAllLines(filename);

            foreach (string line in lines)
            {
                // A line counts as an existing entry when its first field is the service name.
                if (line.TrimStart().Split()[0] == servicename)
                {
                    // Stops at the first match; an existing entry is left as it is even if its
                    // port or protocol differ.
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                List<string> newlines = new List<string>(lines.Length + 1);

                foreach (string line in lines)
                {
                    newlines.Add(line);
                }

                // The entry has the form "pctdbs 23457/tcp #TRIP client access", with runs of
                // spaces between fields and the comment after a # mark.
                newlines.Add(string.Format("{0}          {1}/{2}                           #{3}", servicename, port, protocol, comment));

                // Saves the previous contents to services.old, overwriting any earlier backup,
                // before the file is rewritten.
                File.Copy(filename, string.Format("{0}.old", filename), true);

                File.WriteAllLines(filename, newlines.ToArray());
            }
        }
    }
}
