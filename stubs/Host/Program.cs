// Console host standing in for the phone: starts an app activity by class name on the Android stand-in and takes one user action a line.
using System;
using System.IO;
using AndroidHost;

if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project stubs/Host -- ACTIVITY_CLASS [DATA_DIR]   (e.g. App6.MainActivity)");
    return 2;
}
var dataDir = args.Length > 1 ? args[1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "App6.Host");
using var host = new Host(dataDir, Console.Out) { Timeout = TimeSpan.FromSeconds(5) };
try
{
    host.Start(args[0]);
}
catch (HostException e)
{
    Console.WriteLine(e.Message);
    return 1;
}
Console.WriteLine(host.Screen());
Console.WriteLine(Host.Help);
for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
{
    try { host.Do(line); }
    catch (HostException e) { Console.WriteLine("? " + e.Message); }
    if (host.Crash != null)
        return 1;
}
host.Stop();
return 0;
