using System.Diagnostics;
using Serilog;

namespace Renrevel.ServiceUpdater.Helper
{
    /// <summary>
    /// Runs a command line through bash (Linux) or cmd (Windows) and returns what it printed.
    /// </summary>
    public static class ShellHelper
    {
        public static string Bash(string command)
        {
            return Run("/bin/bash", "-c", command, false);
        }

        /// <param name="withErrors">Also return what the command printed to stderr (taskkill reports there)</param>
        public static string Cmd(string command, bool withErrors)
        {
            return Run("cmd.exe", "/c", command, withErrors);
        }

        private static string Run(string shell, string commandSwitch, string command, bool withErrors)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = shell,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            startInfo.ArgumentList.Add(commandSwitch);
            startInfo.ArgumentList.Add(command);

            using var process = Process.Start(startInfo);
            // Nothing is typed in: a command that asks for input reads end of file.
            process.StandardInput.Close();
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (!string.IsNullOrWhiteSpace(error.Result))
            {
                Log.Warning($"{command}: {error.Result}");
            }
            return withErrors ? output + error.Result : output;
        }
    }
}
