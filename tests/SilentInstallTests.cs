using System;
using System.IO;
using System.Reflection;
using Xunit;

public class SilentInstallTests
{
    // The silent start's two steps, as Main joins them: unpack the setup program, then run it.
    static int Install(string target)
    {
        Type installer = typeof(Installer);
        string payload = (string)installer.GetMethod("Payload", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        try { return (int)installer.GetMethod("Install", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { payload, target, true }); }
        finally { Directory.Delete(Path.GetDirectoryName(payload), true); }
    }

    [Fact]
    public void InstallsTheAppIntoTheFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "silent install " + Guid.NewGuid().ToString("N"));
        Assert.Equal(0, Install(folder));
        Assert.True(File.Exists(Path.Combine(folder, "AutoBooks.exe")));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void HandsOnTheFailureOfAFolderThatCannotBeMade()
    {
        string file = Path.GetTempFileName();
        Assert.NotEqual(0, Install(Path.Combine(file, "app")));
        File.Delete(file);
    }
}
