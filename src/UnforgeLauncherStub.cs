/*
 * Unpacks a zip embedded as a manifest resource into a per-user folder under local application
 * data, named by version, then starts the executable inside and passes on the stub's own
 * command-line arguments. A ".ready" file written after extraction marks the folder as complete.
 * If that file or the executable is missing, the folder is wiped and extraction runs again. Errors
 * are shown in a message box and reported as exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

internal static class UnforgeLauncherStub
{
    private const string ResourceName = "launcher-bundle.zip";
    /// <summary>
    /// Names the runtime folder and is written into the ready marker, so changing it makes a new
    /// folder instead of reusing one.
    /// </summary>
    private const string VersionMarker = "3.0.2";

    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var runtimeDir = Path.Combine(localAppData, "Unforge", "launcher-runtime", VersionMarker);
            var readyMarker = Path.Combine(runtimeDir, ".ready");
            var exePath = Path.Combine(runtimeDir, "Unforge Launcher", "Unforge Launcher.exe");

            // Either file missing counts as an earlier run that did not finish.
            if (!File.Exists(readyMarker) || !File.Exists(exePath))
            {
                if (Directory.Exists(runtimeDir))
                {
                    // A failed delete is ignored here; extraction may then hit leftover files and
                    // end in the outer catch.
                    try { Directory.Delete(runtimeDir, true); } catch { }
                }
                Directory.CreateDirectory(runtimeDir);

                // The GUID gives each start its own temp file, so two starts at once do not share
                // one.
                var tempZip = Path.Combine(Path.GetTempPath(), "unforge-launcher-" + Guid.NewGuid().ToString("N") + ".zip");
                try
                {
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
                    {
                        if (stream == null)
                        {
                            MessageBox.Show("Embedded launcher payload is missing.", "Unforge Launcher", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return 1;
                        }
                        using (var file = File.Create(tempZip))
                        {
                            stream.CopyTo(file);
                        }
                    }

                    ZipFile.ExtractToDirectory(tempZip, runtimeDir);
                    // Written only after extraction succeeds, so an interrupted extraction leaves
                    // no marker and the next start does it again.
                    File.WriteAllText(readyMarker, VersionMarker, Encoding.UTF8);
                }
                finally
                {
                    if (File.Exists(tempZip))
                    {
                        try { File.Delete(tempZip); } catch { }
                    }
                }
            }

            if (!File.Exists(exePath))
            {
                MessageBox.Show("Could not find Unforge Launcher.exe after extraction.", "Unforge Launcher", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }

            var startInfo = new ProcessStartInfo();
            startInfo.FileName = exePath;
            startInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
            startInfo.Arguments = BuildArgs(args);
            startInfo.UseShellExecute = true;
            // The stub exits right away and does not wait for the launcher.
            Process.Start(startInfo);
            return 0;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Failed to start Unforge Launcher:\n" + ex.Message, "Unforge Launcher", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    private static string BuildArgs(string[] args)
    {
        if (args == null || args.Length == 0) return "";
        var sb = new StringBuilder();
        for (int i = 0; i < args.Length; i++)
        {
            if (i > 0) sb.Append(' ');
            var value = args[i] ?? "";
            // Only empty arguments and those with a space or quote get wrapped, with inner quotes
            // escaped and the backslashes before a quote doubled: say "hi" becomes "say \"hi\"".
            if (value.Length == 0 || value.IndexOf(' ') >= 0 || value.IndexOf('"') >= 0)
            {
                // A backslash run before a quote is doubled and the quote escaped: a\"b becomes
                // a\\\"b.
                var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
                // Trailing backslashes are doubled so they do not escape the closing quote: C:\my
                // dir\ becomes "C:\my dir\\".
                sb.Append('"').Append(Regex.Replace(escaped, @"(\\+)$", "$1$1")).Append('"');
            }
            else
            {
                sb.Append(value);
            }
        }
        return sb.ToString();
    }
}
