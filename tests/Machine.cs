// Test helper: a simulated Windows machine for the stand-in in stubs/, written as the
// "NAME=value;..." pairs of its WIN_* variables.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsInfo.Tests
{
  internal static class Machine
  {
    private static readonly string[] Names =
    {
      "WIN_MAJOR", "WIN_MINOR", "WIN_BUILD", "WIN_PLATFORM", "WIN_CSD", "WIN_SP_MAJOR", "WIN_SP_MINOR",
      "WIN_SUITE", "WIN_PRODUCT_TYPE", "WIN_ARCH", "WIN_PRODUCT_INFO", "WIN_SERVERR2"
    };

    // The stand-in reads the process's native environment, which Environment.SetEnvironmentVariable
    // leaves alone on Linux.
    [DllImport("libc.so.6")]
    private static extern int setenv(string name, string value, int overwrite);

    [DllImport("libc.so.6")]
    private static extern int unsetenv(string name);

    private static string[][] Pairs(string machine)
    {
      return machine.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split('=', 2)).ToArray();
    }

    /// <summary>
    /// Makes this process's later Win32 calls see the given machine.
    /// </summary>
    public static void Use(string machine)
    {
      foreach (string name in Names) unsetenv(name);
      foreach (string[] pair in Pairs(machine)) setenv(pair[0], pair[1], 1);
    }

    /// <summary>
    /// Runs the example on the given machine in a process of its own, as OsVersionInfo.Current is
    /// read once a process, and returns all that it printed.
    /// </summary>
    public static string RunExample(string machine)
    {
      var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
      {
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };
      foreach (string name in Names) start.Environment.Remove(name);
      foreach (string[] pair in Pairs(machine)) start.Environment[pair[0]] = pair[1];

      using (Process process = Process.Start(start))
      {
        string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return output;
      }
    }
  }
}
