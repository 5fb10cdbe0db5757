/*
 * Drives the stubbed host with typed lines as frames, then checks the console text and the host's
 * static lists. Play captures output, restarts the host in the game folder so it loads the script
 * DLLs, and plays each line. PlayWith swaps one game file for the run and restores it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GTA;
using GTA.Native;
using Xunit;

public class CoreTests
{
    // Plays typed frames in the built game folder.
    private static string Play(params string[] lines)
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory + "/../../../../game";
        Host.Start();
        // Each line is one frame: a key name raises KeyUp, then Tick runs and requested models
        // load.
        Array.ForEach(lines, Host.Play);
        return output.ToString();
    }

    // Plays with the game file at path set aside, and text in its place unless null.
    private static string PlayWith(string path, string text, params string[] lines)
    {
        File.Move(path, path + "~");
        try
        {
            if (text != null)
                File.WriteAllText(path, text);
            return Play(lines);
        }
        finally
        {
            // Runs even if play throws; File.Delete ignores a missing file, so the null-text case
            // is restored too.
            File.Delete(path);
            File.Move(path + "~", path);
        }
    }

    [Fact]
    public void MenuListsThePedsAndOpensOnlyWhileClosed()
    {
        string output = Play("F11", "F11", "Up", "Back", "Down");

        Assert.StartsWith("[BririBex.Resources.banner.png] \nSelect A Model\n> [ ] Set As Player <Mask>\n  a_m_y_hipster_01\n  s_m_y_cop_01\n  a_f_y_beach_01\n", output);
        Assert.EndsWith("> a_f_y_beach_01\nSelect to spawn 'a_f_y_beach_01'\n", output);
        // Enter on the disabled item does nothing, and the final blank line is its empty
        // description.
        Assert.EndsWith("Mask>\n> Peds.txt not found... (disabled)\n\n", PlayWith("scripts/Norrabex/Peds.txt", null, "F11", "Down", "Enter"));
    }

    [Fact]
    public void SpawnedPedsKeepBlipsTillDeathOrAbort()
    {
        Assert.Contains("Loading model...\n~b~Ped~s~ spawned!\n[", Play("F11", "Down", "Enter", "kill", "Enter", ""));
        Ped ped = Host.Peds[1];
        Assert.Equal("a_m_y_hipster_01 (10, 0, 0) alive, released False, default clothes True, blip Blue a_m_y_hipster_01", ped.ToString());
        Assert.Empty(Host.Loaded);
        Assert.EndsWith("dead, released True, default clothes True, blip none", Host.Peds[0].ToString());

        Host.Abort();
        Assert.Null(ped.CurrentBlip);

        // A Peds.txt holding one blank name must not hang the script; Wait gives false after five
        // seconds.
        Assert.True(Task.Run(() => PlayWith("scripts/Norrabex/Peds.txt", " ", "F11", "Down", "Enter")).Wait(5000));
        Assert.Empty(Host.Peds);
    }

    [Fact]
    public void SetAsPlayerAndDeathChangeThePlayerModel()
    {
        string output = Play("F11", "Enter", "Down", "Enter", "die", "die");

        Assert.Contains("> [x] Set As Player", output);
        Assert.Empty(Host.Peds);
        Assert.Single(output.Split('\n'), line => line.Contains("BRIRIBEX"));
        Assert.Equal("PLAYER_ONE (0, 0, 1) dead, released False, default clothes True, blip none", Game.Player.Character.ToString());
        Assert.DoesNotContain("BRIRIBEX", Play("die"));

        // The ini sits beside BririBex.dll, so its settings come from this text.
        PlayWith("scripts/BririBex.ini", "[core]\nmenu_key = F10\nchange_model_on_death = false", "F10", "Enter", "Down", "Enter", "die");
        Assert.Equal("a_m_y_hipster_01", Game.Player.Character.Model.Name);
    }
}
