// Stands in for the setup program that src/Installer.cs embeds as `installer`.
// Run as `install.exe /S [/TEST] /D=folder`, it copies itself into the folder as the app
// and, unless /TEST is given, records the folder where Installer.cs looks for a previous install.
// Run with no /D=, it stands in for the installed app.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

public static class Setup
{
    public static int Main()
    {
        // /D= comes last and takes the rest of the command line, spaces included.
        string line = Environment.CommandLine;
        int at = line.IndexOf(" /D=");
        if (at < 0)
        {
            Console.WriteLine("Installed in " + AppDomain.CurrentDomain.BaseDirectory);
            return 0;
        }
        string folder = line.Substring(at + 4);
        try
        {
            Directory.CreateDirectory(folder);
            File.Copy(Assembly.GetExecutingAssembly().Location, Path.Combine(folder, "AutoBooks.exe"), true);
            if (!line.Substring(0, at).Contains(" /TEST"))
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\AutoBooks")) key.SetValue("InstallDirectory", folder);
            return 0;
        }
        catch (Exception error)
        {
            Console.Error.WriteLine(error.Message);
            return 1;
        }
    }
}
