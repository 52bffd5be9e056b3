using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs the program as a user does: the player in its own process, with HOME pointed at a fresh
    /// temporary folder (or a given one, to run again over the same data), the lines as standard input.
    /// </summary>
    public class Run
    {
        public string Home, Out, Err;

        public static Run Player(params string[] lines) { return Again(null, lines); }

        public static string NewHome() { return Directory.CreateTempSubdirectory("dice-test-").FullName; }

        public static Run Again(string home, params string[] lines)
        {
            Run r = new Run { Home = home ?? NewHome() };
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            psi.Environment["HOME"] = r.Home;
            using (Process p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(string.Join("\n", lines) + "\n");
                p.StandardInput.Close();
                r.Out = p.StandardOutput.ReadToEnd();
                r.Err = err.Result;
                p.WaitForExit();
            }
            return r;
        }

        /// <summary>The data folder the program keeps its dice in (DiceIO.diceDataPath under this HOME).</summary>
        public string Dice(string path = "")
        {
            return Path.Combine(Directory.GetDirectories(Path.Combine(Home, "Documents"), "CustomDice", SearchOption.AllDirectories)[0], path);
        }
    }
}
