/*
 * Runs WebPartInstaller against a scratch folder under the temp directory. The constructor clears
 * the installer's registry key and points SystemDrive into that folder, so the layouts path lands
 * there. It also puts a fake cab and a shell-script setup.bat that records its arguments into the
 * target directory, and Dispose undoes these changes. Each test then reads the recorded arguments
 * and checks that the cab was copied or removed.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace PPSPrint.Tests
{
    public class WebPartInstallerTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string targetDir;
        readonly string layoutsDir;
        readonly string cabName = Constant("addOnFileName");
        readonly string systemDrive = Environment.GetEnvironmentVariable("SystemDrive");

        public WebPartInstallerTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(RegistryData.appKey, false);
            // TargetDir keeps a trailing slash because file names are appended to it directly.
            targetDir = Path.Combine(root, "target") + "/";
            // addOnDir uses backslashes; with SystemDrive set to root/sys, the layouts folder
            // resolves under the scratch folder.
            layoutsDir = Path.Combine(root, "sys") + Constant("addOnDir").Replace('\\', '/');
            Directory.CreateDirectory(targetDir);
            Environment.SetEnvironmentVariable("SystemDrive", Path.Combine(root, "sys"));
            File.WriteAllText(targetDir + cabName, "cab");
            // setup.bat is a shell script here: it writes its arguments to a file named arguments
            // beside itself, and chmod makes it runnable.
            File.WriteAllText(targetDir + "setup.bat", "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/arguments\"\n");
            Process.Start("chmod", "+x \"" + targetDir + "setup.bat\"").WaitForExit();
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(RegistryData.appKey, false);
            Environment.SetEnvironmentVariable("SystemDrive", systemDrive);
            Directory.Delete(root, true);
        }

        static string Constant(string name)
        {
            // Reads a private static field of WebPartInstaller by reflection, so the tests use the
            // same cab name and folder as the installer.
            return (string)typeof(WebPartInstaller).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        static void SetUrls(string webUrl, string siteUrl)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryData.appKey))
            {
                key.SetValue("WebUrl", webUrl);
                key.SetValue("SiteUrl", siteUrl);
            }
        }

        WebPartInstaller Installer()
        {
            WebPartInstaller installer = new WebPartInstaller();
            installer.Context = new InstallContext(null, new[] { "TargetDir=" + targetDir });
            return installer;
        }

        string Uninstall()
        {
            // The layouts folder must exist before Uninstall; Trim drops the newline that echo
            // adds.
            Directory.CreateDirectory(layoutsDir);
            Installer().Uninstall(new Hashtable());
            return File.ReadAllText(targetDir + "arguments").Trim();
        }

        [Fact]
        public void InstallCopiesTheCabRunsSetupWithTheRegistryUrlsThenStopsAtTheRegistryStamp()
        {
            SetUrls("http://portal/sites/bi", "http://portal");

            // Install is expected to throw NotImplementedException after the cab copy and the
            // setup run that are checked below.
            Assert.Throws<NotImplementedException>(() => Installer().Install(new Hashtable()));

            Assert.Equal("cab", File.ReadAllText(Path.Combine(layoutsDir, cabName)));
            Assert.Equal("/install /weburl http://portal/sites/bi /siteurl http://portal", File.ReadAllText(targetDir + "arguments").Trim());
        }

        [Fact]
        public void UninstallDeletesTheCabAndItsFolderAndRunsSetup()
        {
            SetUrls("http://portal/sites/bi", "http://portal");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(layoutsDir).FullName, cabName), "cab");

            Assert.Equal("/uninstall /weburl http://portal/sites/bi /siteurl http://portal", Uninstall());
            Assert.False(Directory.Exists(layoutsDir));
        }

        [Fact]
        public void UrlsDefaultToLocalhostWhenAbsentOrUnsafe()
        {
            // The constructor deleted the registry key, so both URLs fall back to localhost.
            Assert.Equal("/uninstall /weburl http://localhost /siteurl http://localhost", Uninstall());

            // A URL containing an ampersand, a space or a double quote is replaced by localhost on
            // its own, and the other URL stays as set.
            foreach (string unsafeUrl in new[] { "http://portal/?a=1&b=2", "http://portal/my site", "http://portal/\"x\"" })
            {
                SetUrls(unsafeUrl, "http://portal");
                Assert.Equal("/uninstall /weburl http://localhost /siteurl http://portal", Uninstall());
                SetUrls("http://portal/sites/bi", unsafeUrl);
                Assert.Equal("/uninstall /weburl http://portal/sites/bi /siteurl http://localhost", Uninstall());
            }
        }
    }
}
