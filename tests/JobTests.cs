/*
 * Tests the tray app in two ways. In-process, they read private fields of TrayApplicationContext
 * by reflection and click its Exit menu item. Out of process, they run the executable under mono
 * with a faked clock, and redirect HOME and PATH so that chimes and clock resyncs show up as files
 * and standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace HourlyChimeTray.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null, and the
        /// GetValue call then throws.
        /// </summary>
        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        [Fact]
        public void StartShowsTrayIconAndExitStopsIt()
        {
            var context = new TrayApplicationContext();
            var trayIcon = Field<NotifyIcon>(context, "trayIcon");
            var timer = Field<System.Windows.Forms.Timer>(context, "timer");
            Assert.True(trayIcon.Visible);
            Assert.Equal("Hourly Chime Running", trayIcon.Text);
            Assert.True(timer.Enabled);

            // Single throws unless exactly one menu item is titled Exit.
            trayIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Exit").PerformClick();

            Assert.False(trayIcon.Visible);
            Assert.False(timer.Enabled);
        }

        [Fact]
        public void StartResyncsClockAndChimesOnceAtTheHour()
        {
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            string chime = Path.Combine(home, "chime.raw");
            // This ALSA config sends the default output device to a file, so the chime sound lands
            // in the temp home directory.
            File.WriteAllText(Path.Combine(home, ".asoundrc"),
                "pcm.!default { type file; slave.pcm null; file \"" + chime + "\"; format raw; truncate false }");
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            // datefudge starts the process eight seconds before the hour.
            var start = new ProcessStartInfo("datefudge", "\"2026-01-01 12:59:52\" mono HourlyChimeTray.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            start.EnvironmentVariables["HOME"] = home;
            // Putting stubs first on PATH lets a stub w32tm be found first. The stdout assertion
            // expects exactly one resync line from it.
            start.EnvironmentVariables["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var program = Process.Start(start))
            {
                // Ticks come about 5, 10 and 15 s after start: the first a few seconds before the
                // hour, the next two inside its first 10 s. Each play writes a new chime.raw* file.
                Thread.Sleep(7500);
                int playsBeforeHour = Directory.GetFiles(home, "chime.raw*").Length;
                Thread.Sleep(11000);
                string[] plays = Directory.GetFiles(home, "chime.raw*");
                // Killing the process first lets ReadToEnd finish, because stdout closes when the
                // process exits.
                program.Kill();
                Assert.Equal("w32tm /resync", program.StandardOutput.ReadToEnd().Trim());
                Assert.Equal(0, playsBeforeHour);
                Assert.True(new FileInfo(Assert.Single(plays)).Length > 0);
            }
        }
    }
}
