using GTA;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CocainBusiness.Tests
{
    /// <summary>
    /// Each test lays out a game folder with the mod and a fresh copy of its ini file, starts the mod
    /// as the game stand-in's Main does, and types what a player types.
    /// </summary>
    public class CocainBusinessTests
    {
        /// <summary>
        /// Each goto moves the player, and the vehicle the player sits in, to these coordinates;
        /// Inside and Outside are the text a status line prints for the player, matched as a
        /// substring so a heading can follow, as in Inside + " heading 175".
        /// </summary>
        private const string Entrance = "goto 124.53 -1676.14 29.42";
        private const string Workstation = "goto 1087.31 -3194.33 -38.99";
        private const string DropOff = "goto 499.02 -1337.55 29.32";
        private const string Inside = "player at 1088.68 -3187.7 -38.99";
        private const string Outside = "player at 124.53 -1676.14 29.42";
        private readonly string ini;

        /// <summary>
        /// A new random temp folder per test makes every test start from the ini as built; setting
        /// the current directory is what lets Host.Start find scripts\*.dll, since that path is
        /// relative to it.
        /// </summary>
        public CocainBusinessTests()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "scripts"));
            foreach (var file in new[] { "CocainBusiness.dll", "CocainBusiness.ini" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, "scripts", file));
            }
            ini = Path.Combine(folder, "scripts", "CocainBusiness.ini");
            Environment.CurrentDirectory = folder;
        }

        /// <summary>Starts the game with the mod, then types the commands.</summary>
        private static string Play(params string[] commands)
        {
            Host.Start();
            return Type(commands);
        }

        /// <summary>Types more commands into the running game.</summary>
        private static string Type(params string[] commands)
        {
            // Console.Out stays pointed at this writer after the run, so later prints land here
            // too; only what this call's commands print is returned.
            var output = new StringWriter();
            Console.SetOut(output);
            // Host.Run runs one frame per line, and each command is acted on before that frame's
            // KeyDown and Tick, so a status line shows the world as the previous frame left it.
            Host.Run(new StringReader(string.Join("\n", commands)));
            return output.ToString();
        }

        private void Edit(string text, string replacement)
        {
            // A plain text replace: if the text is not in the ini, the file is rewritten unchanged
            // and the test goes on without the edit.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace(text, replacement));
        }

        private void Own(params string[] flags)
        {
            foreach (var flag in flags)
            {
                // Turns a flag on only where the ini spells it exactly flag=false.
                Edit(flag + "=false", flag + "=true");
            }
        }

        private static int Count(string output, string text)
        {
            // The text is escaped so it is counted literally; dots, brackets and $ in it would
            // otherwise act as regex syntax.
            return Regex.Matches(output, Regex.Escape(text)).Count;
        }

        private static int Grams(string output)
        {
            // Reads the first number after "produced: ~g~" in the output; with no match the group
            // is empty and int.Parse throws, failing the test.
            return int.Parse(Regex.Match(output, @"produced: ~g~(\d+) ").Groups[1].Value);
        }

        [Fact]
        public void Load()
        {
            // With the Upgrade2 line removed, the assertions still expect Lab Upgrade #2 at
            // 100000, and Upgrade1 at the edited 12345.
            Edit("Upgrade1=50000", "Upgrade1=12345");
            Edit("Upgrade2=100000\n", "");

            var output = Play("status", Workstation, "press E");

            Assert.Contains("blip \"Cocain business\" at 124.53 -1676.14 29.42", output);
            // The highlight starts on the first item with a separator below it; from this order
            // two Down presses reach Lab Upgrade #1 and three reach #2, which later tests rely on.
            Assert.Contains("  > Start monitoring (8 hours)\n    -----", output);
            Assert.Contains("Lab Upgrade #1                                    ~g~12345$", output);
            Assert.Contains("Lab Upgrade #2                                  ~g~100000$", output);
            Assert.Contains("Production Upgrade                         ~g~1000000$", output);
        }

        [Fact]
        public void EveryFrame()
        {
            // Four frames; the single status comes right after the Entrance frame, so the three
            // markers it lists are those drawn while the player stood at the entrance.
            var output = Play(Entrance, "status", Workstation, "goto 1088.68 -3187.7 -38.99");

            Assert.Equal(3, Count(output, "marker HorizontalCircleFat Yellow"));
            Assert.DoesNotContain("UpsideDownCone", output);
            Assert.Contains("[help] ~w~Buy this building with the basic equipment of a laboratory for ~r~150.000$", output);
            Assert.Contains("[help] ~w~Manage your business", output);
            Assert.Contains("[help] ~w~Leave the building", output);
        }

        [Fact]
        public void BuyBuilding()
        {
            var output = Play("money 200000", Entrance, "press E", "status");

            // 200000 cash minus the 150000 price from the help text leaves 50000.
            Assert.Equal(50000, Game.Player.Money);
            Assert.Contains("ib=true", File.ReadAllText(ini));
            Assert.Contains("_ENABLE_INTERIOR_PROP(247553, \"equipment_upgrade\")", output);
            Assert.Contains(Inside, output);
            Assert.Contains("Welcome to the big business my friend!", output);
        }

        [Fact]
        public void EnterOwnedBuilding()
        {
            Own("ib", "uw1", "uw2", "uw3", "uw4", "uw5", "su", "pu");

            var output = Play(Entrance, "press E", "status");

            Assert.Contains(Inside + " heading 175", output);
            Assert.Equal(8, Count(output, "ped mp_f_cocaine_01"));
            Assert.Equal(3, Count(output, "ped a_m_m_og_boss_01"));
            Assert.Equal(1, Count(output, "AssaultRifle"));
            Assert.Contains("\"coke_press_upgrade\"", output);
        }

        [Fact]
        public void LeaveBuilding()
        {
            Own("ib", "uw1", "su");

            // The first press E enters and the second, pressed where the first put the player,
            // leaves; status prints "ped " before each ped, so its absence means no ped is left.
            var output = Play(Entrance, "press E", "press E", "status");

            Assert.Contains(Outside + " heading 195", output);
            Assert.DoesNotContain("ped ", output);
        }

        [Fact]
        public void BusinessMenuOpensOnlyAtTheWorkstation()
        {
            // Two units off the workstation on Y, so the press must not open the menu.
            var output = Play("goto 1087.31 -3192.33 -38.99", "press E");
            Assert.DoesNotContain("[menu]", output);

            // Type keeps this game running; two printings are expected, one when the menu opens
            // and one when Down moves the highlight to the separator, and the Down after Back must
            // print nothing, so the close line ends the output.
            output = Type(Workstation, "press E", "press E", "press Down", "press Back", "press Down");

            Assert.Equal(2, Count(output, "[menu] Cocain Business - Manage your business"));
            Assert.Contains("  > ---------------------------------", output);
            // Carriage returns are dropped so the check holds whether WriteLine ends lines with
            // \r\n or \n.
            Assert.EndsWith("[menu] Cocain Business closed\n", output.Replace("\r", ""));
        }

        [Fact]
        public void BuyUpgrade()
        {
            Own("ib");

            // Two Down presses reach Lab Upgrade #1 at 50000, so 60000 leaves 10000.
            var output = Play("money 60000", Workstation, "press E", "press Down", "press Down", "press Enter", "status");

            Assert.Equal(10000, Game.Player.Money);
            Assert.Contains("uw1=true", File.ReadAllText(ini));
            Assert.Equal(2, Count(output, "ped mp_f_cocaine_01"));
            Assert.Contains("CONFIRM_BEEP", output);
        }

        [Fact]
        public void TooLittleCashChangesNothing()
        {
            var file = File.ReadAllText(ini);

            // One below the 150000 price: nothing is bought and the ini must stay exactly as it
            // was.
            var output = Play("money 149999", Entrance, "press E", "status");

            Assert.Contains("You dont have enough Money!", output);
            Assert.Contains(Outside, output);
            Assert.Equal(149999, Game.Player.Money);
            Assert.Equal(file, File.ReadAllText(ini));

            // The player is still at the entrance, so press E buys the building for 150000,
            // leaving 49999, one short of the 50000 Lab Upgrade #1; only the ib flag may change in
            // the file.
            file = file.Replace("ib=false", "ib=true");
            output = Type("money 199999", "press E", Workstation, "press E", "press Down", "press Down", "press Enter", "status");

            Assert.Contains("You do not have enough money.", output);
            Assert.Equal(49999, Game.Player.Money);
            Assert.Equal(file, File.ReadAllText(ini));
            Assert.DoesNotContain("ped ", output);
        }

        [Fact]
        public void OwnedUpgradeIsNotSoldAgain()
        {
            Own("ib", "uw2");

            // Three Down presses reach Lab Upgrade #2, whose uw2 flag is already true, so the cash
            // must stay at 500000.
            var output = Play("money 500000", Workstation, "press E", "press Down", "press Down", "press Down", "press Enter", "status");

            Assert.Contains("You bought that already.", output);
            Assert.Equal(500000, Game.Player.Money);
            Assert.DoesNotContain("ped ", output);
        }

        [Fact]
        public void PriceChangedWhileRunningIsCharged()
        {
            Own("ib");
            Play("money 100000", Workstation, "press E");
            // Edited while the menu is open in the same game, so the 70000 expected below (100000
            // minus 30000) means the price is read at purchase, not when the mod loads.
            Edit("Upgrade1=50000", "Upgrade1=30000");

            Type("press Down", "press Down", "press Enter");

            Assert.Equal(70000, Game.Player.Money);
        }

        [Fact]
        public void StartMonitoring()
        {
            Own("ib");

            // The extra tick frame runs after Enter; with no upgrade the grams must fall in 10 to
            // 49, against 50 to 99 with uw1 in the next test.
            var output = Play(Workstation, "press E", "press Enter", "tick", "status");

            Assert.InRange(Grams(output), 10, 49);
            Assert.Contains("ADD_TO_CLOCK_TIME(8, 0, 0)", output);
            Assert.Contains(Outside, output);
            Assert.Contains("vehicle Speedo at 128.03 -1679.03 29.48", output);
            Assert.Contains("blip \"\" at 499.02 -1337.55 29.32, route shown", output);
            Assert.Contains("marker UpsideDownCone Yellow at 499.02 -1337.55 29.32", output);
        }

        [Fact]
        public void ShiftWithAnUpgradeUsesItsRangeAndSendsTheStaffAway()
        {
            Own("ib", "uw1");

            var output = Play(Entrance, "press E", Workstation, "press E", "press Enter", "status");

            Assert.InRange(Grams(output), 50, 99);
            // Checks from the last status line onward, so no ped may remain once the shift has
            // started.
            Assert.DoesNotContain("ped ", output.Substring(output.LastIndexOf("cash ")));
        }

        [Fact]
        public void DeliverPaysGramsTimes70AndStartsAgainFromZero()
        {
            Own("ib", "pu");
            // Reused at the end to run a second shift in the same game.
            var shift = new[] { Workstation, "press E", "press Enter", "enter" };

            var output = Play(Workstation, "press E", "press Enter", DropOff, "status");

            // Walking to the drop-off without the van pays nothing and keeps the route shown.
            Assert.Equal(0, Game.Player.Money);
            Assert.Contains("route shown", output.Substring(output.LastIndexOf("cash ")));

            // Enter finds the van at 128.03 -1679.03, about 4.5 units from the entrance (3.5 and
            // 2.89 apart on X and Y), inside the 5-unit reach, and the next goto moves the van
            // with the player.
            output += Type(Entrance, "enter", DropOff, "status");

            // Grams reads the first produced message, the one from this shift, so the pay is grams
            // times 70; 30 grams would give 2100.
            Assert.Equal(Grams(output) * 70, Game.Player.Money);
            var after = output.Substring(output.LastIndexOf("cash "));
            Assert.Contains("player at 499.71 -1314.32 28.23", after);
            Assert.DoesNotContain("Speedo", after);
            Assert.DoesNotContain("route shown", after);

            // Type returns only this new shift's output, so Grams reads its figure, which with pu
            // off must be back in the no-upgrade range.
            Edit("pu=true", "pu=false");
            Assert.InRange(Grams(Type(shift)), 10, 49);
        }
    }
}
