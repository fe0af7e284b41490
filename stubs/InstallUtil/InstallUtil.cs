// Plays InstallUtil (Mono's installutil.exe never hands an installer its parameters):
// runs the [RunInstaller(true)] installers of an assembly with the /Name=value parameters as their Context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallUtil
{
    static class InstallUtil
    {
        static int Main(string[] args)
        {
            bool uninstall = false;
            string assemblyPath = null;
            List<string> parameters = new List<string>();
            foreach (string arg in args)
            {
                if (arg == "/u")
                {
                    uninstall = true;
                }
                else if (arg.StartsWith("/"))
                {
                    parameters.Add(arg.Substring(1));
                }
                else
                {
                    assemblyPath = arg;
                }
            }
            if (assemblyPath == null)
            {
                Console.Error.WriteLine("Usage: InstallUtil.exe [/u] /TargetDir=DIR/ ASSEMBLY");
                return 1;
            }

            try
            {
                foreach (Type type in Assembly.LoadFrom(assemblyPath).GetExportedTypes())
                {
                    RunInstallerAttribute runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                    if (typeof(Installer).IsAssignableFrom(type) && runInstaller != null && runInstaller.RunInstaller)
                    {
                        Installer installer = (Installer)Activator.CreateInstance(type);
                        installer.Context = new InstallContext(null, parameters.ToArray());
                        if (uninstall)
                        {
                            installer.Uninstall(new Hashtable());
                        }
                        else
                        {
                            // Only Install or Uninstall is called, with a throwaway state
                            // dictionary; InstallUtil.exe runs installers in a transaction that
                            // calls Commit afterwards, rolls back on failure and saves state to an
                            // .InstallState file, none of which happens here.
                            installer.Install(new Hashtable());
                        }
                        Console.WriteLine((uninstall ? "Uninstalled " : "Installed ") + type.FullName);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
            return 0;
        }
    }
}
