/*
 * Runs a tray-only Windows Forms app that plays a WAV chime once near the start of each hour. The
 * context adds a tray icon with an Exit item, requests an elevated clock resync, then checks the
 * clock every five seconds on the UI thread. lastChimedHour stops repeat chimes within an hour.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Media;
using System.Threading;
using System.Drawing;

namespace HourlyChimeTray
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new TrayApplicationContext());
        }
    }

    public class TrayApplicationContext : ApplicationContext
    {
        private NotifyIcon trayIcon;
        private System.Windows.Forms.Timer timer;
        private int lastChimedHour = -1;

        public TrayApplicationContext()
        {
            trayIcon = new NotifyIcon()
            {
                Icon = new Icon("chime_ico.ico"),
                Text = "Hourly Chime Running",
                Visible = true,
                ContextMenuStrip = new ContextMenuStrip()
            };
            trayIcon.ContextMenuStrip.Items.Add("Exit", null, OnExit);

            try
            {
                // With the runas verb Windows may show an elevation prompt; a refusal or launch
                // failure throws and is ignored.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "w32tm.exe",
                    Arguments = "/resync",
                    Verb = "runas",
                    CreateNoWindow = true,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });
            }
            catch { }

            timer = new System.Windows.Forms.Timer();
            timer.Interval = 5000;
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // Seconds 0–9 allow two ticks, such as 12:00:03 and 12:00:08; the second is skipped
            // because lastChimedHour is already 12.
            if (now.Minute == 0 && now.Second < 10 && now.Hour != lastChimedHour)
            {
                try
                {
                    using (SoundPlayer player = new SoundPlayer("casio_hourly_chime.wav"))
                    {
                        // PlaySync blocks the UI thread, so ticks and Exit wait until the sound
                        // ends.
                        player.PlaySync();
                    }
                }
                catch { }
                // Set even when playback fails, so a missing file is not retried that hour.
                lastChimedHour = now.Hour;
            }
        }

        private void OnExit(object sender, EventArgs e)
        {
            timer.Stop();
            trayIcon.Visible = false;
            trayIcon.Dispose();
            Application.Exit();
        }
    }
}
