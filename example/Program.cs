// The library's example: names the running Windows release, then prints the raw values behind it.
using System;
using WindowsInfo;

Console.WriteLine(WinVersion.Discover().FullName());

OsVersionInfo raw = WinVersion.RunningWindowsVersion();
Console.WriteLine("Platform: {0}", raw.OsPlatform);
Console.WriteLine("Product type: {0}", raw.OsProduct);
Console.WriteLine("Architecture: {0}", raw.OsArchitecture);
Console.WriteLine("Service pack: {0}", raw.OsCsdVersion);
Console.WriteLine("Extended: {0}", raw.FlagHasExtended);
