/*
 * Acts as an installer component that deploys and removes a web part add-on. Install copies a cab
 * file from the setup's TargetDir into a folder on the system drive, runs setup.bat with web and
 * site URLs read from the registry, then records today's UTC date through RegistryPrivateData.
 * Uninstall deletes the file and folder and runs setup.bat again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace PPSPrint
{
    [RunInstaller(true)]
    public class WebPartInstaller : Installer
    {
        const string siteUrlValue = "SiteUrl";
        const string webUrlValue = "WebUrl";
        const string defaultUrl = "http://localhost";
        const string targetDirVar = "TargetDir";

        const string addOnDir = @"\Program Files\Common Files\Microsoft Shared\web server extensions\12\TEMPLATE\LAYOUTS\PerformancePoint Print AddOn";
        const string addOnFileName = "PerformancePoint Print AddOn.cab";

        /// <summary>
        /// setup.bat is started through the shell, so a URL containing any of these characters
        /// could split or redirect its command line.
        /// </summary>
        static readonly char[] unsafeArgumentChars = new char[] { '&', '|', '<', '>', '^', '"', '(', ')', ' ', '\t', '\r', '\n' };

        private System.ComponentModel.IContainer components = null;

        public WebPartInstaller()
            : base()
        {
            this.InitializeComponent();
        }
        void ReadRegistryKey(out string webUrl, out string siteUrl)
        {
            webUrl = defaultUrl;
            siteUrl = defaultUrl;
            var subKey = Registry.LocalMachine.OpenSubKey(RegistryData.appKey);

            if (subKey != null)
            {
                webUrl = (string)subKey.GetValue(webUrlValue, defaultUrl);
                siteUrl = (string)subKey.GetValue(siteUrlValue, defaultUrl);
                subKey.Close();
            }
            if (!IsSafeArgument(webUrl))
            {
                webUrl = defaultUrl;
            }
            if (!IsSafeArgument(siteUrl))
            {
                siteUrl = defaultUrl;
            }
        }
        static bool IsSafeArgument(string value)
        {
            return value == null || value.IndexOfAny(unsafeArgumentChars) < 0;
        }
        void InstallWebPart(bool install)
        {
            var targetDir = Context.Parameters[targetDirVar];

            string webUrl, siteUrl;
            ReadRegistryKey(out webUrl, out siteUrl);
            var sysDir = Environment.GetEnvironmentVariable("SystemDrive");
            // SystemDrive is a drive such as "C:" and addOnDir starts with a backslash, so the
            // concatenation is an absolute path.
            var path = sysDir + addOnDir;
            var outFileName = Path.Combine(path, addOnFileName);
            if (install)
            {
                var inFileName = Path.Combine(targetDir, addOnFileName);
                Directory.CreateDirectory(path);
                File.Copy(inFileName, outFileName, true);
            }
            else
            {
                File.Delete(outFileName);
                // Directory.Delete is not recursive, so it throws if anything else remains in the
                // folder or the folder is already gone.
                Directory.Delete(path);
            }
            // TargetDir is joined to setup.bat without a separator, so it must end with one;
            // WaitForExit holds the install until the batch file finishes.
            var si = new ProcessStartInfo(targetDir + "setup.bat", String.Format("{0} /weburl {1} /siteurl {2}", install ? @"/install": @"/uninstall", webUrl, siteUrl));
            si.UseShellExecute = true;
            var p = new Process();
            p.StartInfo = si;
            p.Start();
            p.WaitForExit();
            p.Close();
        }
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
            InstallWebPart(true);
            // Reached only if InstallWebPart did not throw.
            RegistryPrivateData.ExValue = DateTime.UtcNow.Date;
        }
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
            InstallWebPart(false);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
