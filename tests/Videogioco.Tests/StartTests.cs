using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Raylib_cs;
using Xunit;

namespace Videogioco.Tests
{
    public class StartTests
    {
        // Runs the built game on the display that xvfb-run gives and waits for its render target.
        // The player falls into the doorway of episode 1 while holding D, strafing into its wall,
        // then takes a screenshot with raylib's F12 and quits with Escape as a player would.
        [Fact]
        public void GameOpensKeepsThePlayerInTheDoorwayAndQuitsOnEscape()
        {
            string shot = Path.Combine(AppContext.BaseDirectory, "screenshot000.png");
            File.Delete(shot);
            var info = new ProcessStartInfo("dotnet", "004_Videogioco.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var output = new StringWriter();
            var framebuffer = new ManualResetEventSlim();
            var screenshot = new ManualResetEventSlim();
            using var game = Process.Start(info);
            game.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (output) output.WriteLine(e.Data);
                if (e.Data.Contains("Framebuffer object created successfully")) framebuffer.Set();
                if (e.Data.Contains("Screenshot taken successfully")) screenshot.Set();
            };
            game.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.WriteLine(e.Data); };
            game.BeginOutputReadLine(); game.BeginErrorReadLine();
            try
            {
                Assert.True(framebuffer.Wait(TimeSpan.FromSeconds(60)), "no framebuffer:\n" + output);
                // The fall takes about 3.2 s, and the walkers reach the doorway about 2 s after
                // it, so D is held from before the landing until about 1 s after it.
                Thread.Sleep(2500);
                Assert.False(game.HasExited, "the game stopped by itself:\n" + output);
                Press("d", 1800);
                Press("F12", 200);
                Assert.True(screenshot.Wait(TimeSpan.FromSeconds(10)), "no screenshot:\n" + output);
                Process.Start("xdotool", "key Escape").WaitForExit(10000);
                Assert.True(game.WaitForExit(20000), "the game did not quit on Escape:\n" + output);
                game.WaitForExit();
            }
            finally
            {
                if (!game.HasExited) game.Kill(true);
            }
            Assert.Equal(0, game.ExitCode);
            Assert.Contains("Window closed successfully", output.ToString());

            // The doorway cell (8, 8) sits at pixel (52, 542) of the minimap. The walls on both
            // sides stop the strafe, so the red player marker must still be there.
            Image image = Raylib.LoadImage(shot);
            Color cell = Raylib.GetImageColor(image, 52, 542);
            Raylib.UnloadImage(image);
            Assert.True(cell.R > 150 && cell.G < 100 && cell.B < 100, $"the player left the doorway: {cell.R} {cell.G} {cell.B}");
        }

        static void Press(string key, int milliseconds)
        {
            Process.Start("xdotool", "keydown " + key).WaitForExit(10000);
            Thread.Sleep(milliseconds);
            Process.Start("xdotool", "keyup " + key).WaitForExit(10000);
        }
    }
}
