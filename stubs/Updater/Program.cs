// Stand-in for the GARVAREN updater (GARVAREN.Updater.exe): it reads the arguments UpdateBox starts it with and tells
// the user which version would be installed from where, with which release notes; it installs nothing.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GARVAREN.Updater
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            options.TryGetValue("live_version", out var version);
            options.TryGetValue("setup_url", out var setupUrl);
            options.TryGetValue("release_notes_url", out var releaseNotesUrl);
            MessageBox.Show($"GARVAREN {version} would be installed from {setupUrl}.\nRelease notes: {releaseNotesUrl}", "GARVAREN Updater");
        }
    }
}
