using System;
using System.IO;
using System.Linq;
using FleecaBankingSystem;
using GTA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FleecaBankingSystem.Tests
{
    /// <summary>Each test starts a new game in a fresh game folder holding the shipped ini files.</summary>
    public abstract class GameFolder
    {
        protected GameFolder()
        {
            string shipped = Path.Combine(Path.GetDirectoryName(new Uri(typeof(GameFolder).Assembly.CodeBase).LocalPath), "scripts", "FleecaBankingSystem");
            string folder = Path.Combine(Path.GetTempPath(), "fleeca-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "scripts", "FleecaBankingSystem"));
            foreach (string file in Directory.GetFiles(shipped)) { File.Copy(file, Path.Combine(folder, "scripts", "FleecaBankingSystem", Path.GetFileName(file))); }
            Directory.SetCurrentDirectory(folder);
            GameHost.Reset();
            GUI.AccountBalances = Enumerable.Repeat(0, 10).ToList();
            GUI.GUIOn = false;
            GUI.CurrentScreen = GUI.GUIScreen.Main;
            FleecaBankingScript.IsUsingAtm = false;
            FleecaBankingScript.currentbank = 0;
        }

        protected static string Ini(string file) => "scripts/FleecaBankingSystem/" + file;

        protected static void Set(string file, string section, string name, object value)
        {
            ScriptSettings settings = ScriptSettings.Load(Ini(file));
            settings.SetValue(section, name, value);
            settings.Save();
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) { GameHost.RunFrame(); }
        }

        /// <summary>Runs frames until the condition holds; fails after 500.</summary>
        protected static void RunUntil(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++) { GameHost.RunFrame(); }
            Assert.True(condition());
        }

        /// <summary>Clicks the button labelled so in the last frame; runs the frame that takes the click and the one that shows what it did.</summary>
        protected static void Click(string label)
        {
            var text = GameHost.Frame.Texts.First(t => t.Text == label);
            GameHost.Click(text.X, text.Y);
            Frames(2);
        }

        /// <summary>Presses the control, as Click does.</summary>
        protected static void Press(Control control)
        {
            GameHost.Press(control);
            Frames(2);
        }
    }
}
