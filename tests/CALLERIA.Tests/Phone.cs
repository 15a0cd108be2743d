using System.Diagnostics;
using System.IO;
using System.Linq;
using Android;

namespace CALLERIA.Tests
{
    // Starts the app as the device does, in a process of its own, and types a user's commands.
    static class Phone
    {
        public static string NewFolder() => Directory.CreateTempSubdirectory("calleria").FullName;

        public static readonly string[] ToUserId = { "type entryDomain localhost:8443", "tap buttonNext" };
        public static readonly string[] ToPassword = ToUserId.Concat(new[] { "type entryUserId demo", "tap buttonNext" }).ToArray();
        public static readonly string[] SignIn = ToPassword.Concat(new[] { "type entryPasswd demo1234", "tap buttonNext" }).ToArray();

        // What the device printed from the last screen on.
        public static string Last(string output) => output.Substring(output.LastIndexOf("screen "));

        public static string Run(string folder, params string[] commands) => Run(folder, true, commands);

        // Without trust the stand-in server's certificate does not validate.
        public static string Run(string folder, bool trusted, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", typeof(DeviceConsole).Assembly.Location)
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["HOME"] = folder;
            if (!trusted)
                start.Environment.Remove("SSL_CERT_FILE");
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
