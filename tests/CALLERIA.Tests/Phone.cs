using System.Diagnostics;
using System.IO;
using Android;

namespace CALLERIA.Tests
{
    // Starts the app as the device does, in a process of its own, and types a user's commands.
    static class Phone
    {
        public static string NewFolder() => Directory.CreateTempSubdirectory("calleria").FullName;

        public static string Run(string folder, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", typeof(DeviceConsole).Assembly.Location)
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["HOME"] = folder;
            using (var process = Process.Start(start))
            {
                foreach (var command in commands)
                    process.StandardInput.WriteLine(command);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
