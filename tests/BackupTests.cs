/*
 * Checks the Access backup and restore calls. A backup is a plain file copy into a chosen folder.
 * A restore needs a live web request, so it is driven through the example site by sending that
 * site one FastCGI request.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SafeHost.Tests
{
    // Access backup and restore; the restore inside a request goes to the example site that run.sh starts.
    public class BackupTests
    {
        private readonly DataBase db = new DataBase();

        [Fact]
        public void BackUpAccessCopiesTheFile()
        {
            string source = Path.GetTempFileName();
            File.WriteAllText(source, "access data");
            string folder = Path.GetDirectoryName(source);
            // The copy lands in the folder under the given name plus .mdb, and a missing source
            // makes the call answer false.
            Assert.True(db.BackUpAccess(source, "backup-test", folder));
            Assert.Equal("access data", File.ReadAllText(Path.Combine(folder, "backup-test.mdb")));
            Assert.False(db.BackUpAccess(source + ".missing", "backup-test", folder));
        }

        [Fact]
        public void RestoreAccessOutsideARequestAnswersFalse()
        {
            Assert.False(db.RestoreAccess("sample", Path.GetTempFileName()));
        }

        [Fact]
        public void ExamplePageRestoresIntoTheSiteDataFolder()
        {
            // The example site is reached by going four folders up from the test output directory.
            string site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example"));
            string restored = Path.Combine(site, "data/sample.mdb");
            // The old copy is removed first, so the final File.Exists check proves that this
            // request wrote it.
            File.Delete(restored);
            ProcessStartInfo request = new ProcessStartInfo("cgi-fcgi", "-bind -connect 127.0.0.1:" + (Environment.GetEnvironmentVariable("SAFEHOST_FCGI_PORT") ?? "9105"));
            request.UseShellExecute = false;
            request.RedirectStandardOutput = true;
            request.EnvironmentVariables["REQUEST_METHOD"] = "GET";
            request.EnvironmentVariables["SCRIPT_NAME"] = "/admin/restore.aspx";
            request.EnvironmentVariables["SCRIPT_FILENAME"] = Path.Combine(site, "admin/restore.aspx");
            request.EnvironmentVariables["SERVER_NAME"] = "localhost";
            request.EnvironmentVariables["SERVER_PORT"] = "80";
            using (Process process = Process.Start(request))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe buffer
                // cannot leave both processes waiting on each other.
                string page = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("Restored data/sample.mdb", page);
                Assert.Contains("Bo Chen", page);
            }
            Assert.True(File.Exists(restored));
        }
    }
}
