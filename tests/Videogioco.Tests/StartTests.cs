using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Videogioco.Tests
{
    public class StartTests
    {
        // Runs the built game on the display that xvfb-run gives, waits for its render target,
        // then quits with Escape as a player would.
        [Fact]
        public void GameOpensDrawsAndQuitsOnEscape()
        {
            var info = new ProcessStartInfo("dotnet", "004_Videogioco.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var output = new StringWriter();
            var framebuffer = new ManualResetEventSlim();
            using var game = Process.Start(info);
            game.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (output) output.WriteLine(e.Data);
                if (e.Data.Contains("Framebuffer object created successfully")) framebuffer.Set();
            };
            game.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.WriteLine(e.Data); };
            game.BeginOutputReadLine(); game.BeginErrorReadLine();
            try
            {
                Assert.True(framebuffer.Wait(TimeSpan.FromSeconds(60)), "no framebuffer:\n" + output);
                Thread.Sleep(2000);
                Assert.False(game.HasExited, "the game stopped by itself:\n" + output);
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
        }
    }
}
