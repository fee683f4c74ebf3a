/*
 * Checks on a 64-bit machine whether a redistributable package is registered at one exact version
 * and, if not, runs a bundled installer. Main reads the processor architecture, then the
 * DisplayVersion value under a machine-wide uninstall registry key, and calls installVC when the
 * key is missing or the version differs. installVC waits for the installer with a time limit and
 * reports its exit code.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace VCRedist
{
    class Program
    {
        public static void Main(string[] args)
        {
            WriteInfo("Checking registry...");

            String arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            WriteInfo("Arch: " + arch);

            // The pattern matches "64" anywhere in the value, so "AMD64" passes and "x86" returns
            // early.
            if (!Regex.IsMatch(arch, "64")) {
                WriteInfo("Arch is not 64 bit. Nothing to do here.");
                return;
            }

            string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ad8a2fa1-06e7-4b0d-927d-6e54b3d31028}";
            string registry_name = "DisplayVersion";
            try
            {
                // OpenSubKey opens the key read-only and yields null when it does not exist.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registry_key))
                {
                    if (key != null)
                    {
                        // A missing DisplayVersion value reads as an empty version, which installs.
                        object value = key.GetValue(registry_name, "");
                        WriteInfo("Microsoft Visual C++ 2005 Redistributable (x64) version: " + value.ToString());
                        // The comparison is exact, so any other version, newer or older, triggers
                        // an install.
                        if (value.ToString() != "8.0.61000")
                        {
                            installVC();
                        }
                        else
                        {
                            WriteInfo("VC Redist x64 is already installed");
                        }
                    }
                    else
                    {
                        // A missing key is treated as not installed.
                        installVC();
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        private static void WriteInfo(string message)
        {
            Console.WriteLine(" -- " + message);
        }

        private static void installVC()
        {
            WriteInfo("Installing Microsoft Visual C++ 2005 Redistributable (x64)");

            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Relative to the executable's folder, whatever the working directory.
            startInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin\\x64\\vcredist_x64.EXE");
            startInfo.Arguments = "/q /r:n";
            process.StartInfo = startInfo;
            process.Start();
            // The timeout is 30000 ms. After Kill, the unbounded wait ensures the process has
            // exited before ExitCode is read.
            if (!process.WaitForExit(30000))
            {
                process.Kill();
                process.WaitForExit();
            }
            int code = process.ExitCode;
            process.Dispose();

            // Only exit code 0 counts as success.
            if (code == 0)
            {
                WriteInfo("Done");
            }
            else
            {
                WriteInfo("Failed to install. Got exitcode: " + code);
            }
        }
    }
}
