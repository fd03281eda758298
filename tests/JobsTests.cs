using GTA;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CocainBusiness.Tests
{
    /// <summary>
    /// Each test lays out a game folder with the mod and a fresh copy of its ini file, starts the mod
    /// as the game stand-in's Main does, and types what a player types.
    /// </summary>
    public class JobsTests
    {
        private const string Entrance = "goto 124.53 -1676.14 29.42";
        private readonly string ini;

        public JobsTests()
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

        private static string Play(params string[] commands)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Host.Start();
            Host.Run(new StringReader(string.Join("\n", commands)));
            return output.ToString();
        }

        [Fact]
        public void BuyBuilding()
        {
            var output = Play("money 200000", Entrance, "press E", "status");

            Assert.Equal(50000, Game.Player.Money);
            Assert.Contains("ib=true", File.ReadAllText(ini));
            Assert.Contains("_ENABLE_INTERIOR_PROP(247553, \"equipment_upgrade\")", output);
            Assert.Contains("player at 1088.68 -3187.7 -38.99", output);
            Assert.Contains("Welcome to the big business my friend!", output);
        }
    }
}
