using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Tvsu.Service.Common.CommandExecutor
{
    /// <summary>
    /// Runs a command of the form "/execute program [/arguments args] [/directory dir]" in dir,
    /// by default the program's folder, waits for it and gives its exit code.
    /// </summary>
    public abstract class Executor
    {
        private static readonly Regex commandPattern = new Regex(
            @"^/execute\s+(?<program>.+?)(\s+/arguments\s+(?<arguments>.*?))?(\s+/directory\s+(?<directory>.+?))?\s*$");

        private readonly string command;

        protected Executor(string command)
        {
            this.command = command;
        }

        /// <summary>
        /// Runs the command; a program that cannot start throws.
        /// </summary>
        /// <returns>The exit code as text</returns>
        public string Execute()
        {
            Match match = commandPattern.Match(command);
            if (!match.Success)
            {
                throw new ArgumentException("Not an /execute command: " + command);
            }
            string program = match.Groups["program"].Value;
            ProcessStartInfo startInfo = new ProcessStartInfo(program, match.Groups["arguments"].Value);
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = match.Groups["directory"].Success ? match.Groups["directory"].Value : Path.GetDirectoryName(program);
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode.ToString();
            }
        }
    }
}
