/*
 * Tests InstallActions and ServicesFile against a throwaway services file. The constructor runs
 * before each test: it builds a fresh windir-shaped folder whose etc services file holds Previous,
 * then points windir at it. The tests check four things: Install appends Entry once and keeps the
 * prior text as services.old; a missing TARGETDIR throws and leaves the file untouched; Add skips
 * existing names; and Add throws when the file is absent.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using ValroDex.Trip.Mgr.Install;
using Xunit;

namespace Tests
{
    // One class, since each test points the process-wide windir variable at its own folder.
    public class InstallActionsTests
    {
        const string Entry = "pctdbs          23457/tcp                           #TRIP client access";
        const string Previous = "ssh             22/tcp\nhttp            80/tcp          www\n";

        readonly string services;

        public InstallActionsTests()
        {
            // A new Guid per test keeps each run's files apart.
            string windir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string etc = Path.Combine(windir, "System32", "drivers", "etc");
            Directory.CreateDirectory(etc);
            services = Path.Combine(etc, "services");
            File.WriteAllText(services, Previous);
            Environment.SetEnvironmentVariable("windir", windir);
        }

        static InstallActions Installer(params string[] parameters)
        {
            InstallContext context = new InstallContext();
            // Arguments are name, value pairs; an odd count makes parameters[i + 1] run past the
            // end.
            for (int i = 0; i < parameters.Length; i += 2)
                context.Parameters[parameters[i]] = parameters[i + 1];
            return new InstallActions { Context = context };
        }

        [Fact]
        public void InstallAppendsThePortOnceAndKeepsTheOldFile()
        {
            Installer("TARGETDIR", "/opt/app").Install(new Hashtable());

            string[] lines = File.ReadAllLines(services);
            Assert.Equal(Entry, lines.Last());
            Assert.Single(lines, l => l.StartsWith("pctdbs"));
            Assert.Equal(Previous, File.ReadAllText(services + ".old"));
        }

        [Fact]
        public void InstallWithoutTargetDirThrowsAndLeavesTheFile()
        {
            Exception ex = Assert.ThrowsAny<Exception>(() => Installer().Install(new Hashtable()));

            Assert.Equal("TARGETDIR parameter is missing.", ex.Message);
            // The failure happens before any write, so the text is unchanged and no backup exists.
            Assert.Equal(Previous, File.ReadAllText(services));
            Assert.False(File.Exists(services + ".old"));
        }

        [Fact]
        public void AddAppendsOnlyWhenNoEntryHasTheName()
        {
            ServicesFile.Add("http", 8080, "tcp", "again");

            Assert.Equal(Previous, File.ReadAllText(services));
            Assert.False(File.Exists(services + ".old"));

            // "htt" is a prefix of "http", so this shows that matching uses the whole name.
            ServicesFile.Add("htt", 8080, "tcp", "prefix");

            Assert.StartsWith("htt ", File.ReadAllLines(services).Last());
        }

        [Fact]
        public void AddThrowsWhenTheServicesFileIsMissing()
        {
            // Removing the file makes Add fail to find it.
            File.Delete(services);

            Exception ex = Assert.ThrowsAny<Exception>(() => ServicesFile.Add("pctdbs", 23457, "tcp", "TRIP client access"));

            Assert.Equal("Unable to locate services file - cannot configure pctdbs port!", ex.Message);
        }
    }
}
