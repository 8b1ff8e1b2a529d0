// Stand-in for SonoBus and its Windows installer, for runs and tests on this machine (not SonoBus).
// As SonoBus.exe it appends the link it is started with to sonobus-links.txt beside itself and prints it.
// Under the installer's file name (sonobus-<version>-win.exe) it copies itself to
// <LocalApplicationData>/Programs/SonoBus/SonoBus.exe, one of the places SonoBusLocator looks.
using System.Reflection;

var self = Assembly.GetExecutingAssembly().Location;

if (Path.GetFileName(self).StartsWith("sonobus-", StringComparison.OrdinalIgnoreCase))
{
    var target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "SonoBus", "SonoBus.exe");
    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
    File.Copy(self, target, true);
    Console.WriteLine($"SonoBus installed to {target}");
    return;
}

var link = string.Join(" ", args);
File.AppendAllText(Path.Combine(Path.GetDirectoryName(self)!, "sonobus-links.txt"), link + Environment.NewLine);
Console.WriteLine(link);
