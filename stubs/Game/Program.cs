// Stand-in for the game, which can't run here. Its own folder is the game folder. Like the game,
// it creates every public Script subclass of FleecaBankingSystem.dll; then it reads commands from
// standard input, one a line, plays the player's part and runs the frames. Feed notices and
// help-text changes are printed as they come.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GTA;
using GTA.Math;
using iFruitAddon2;

class Program
{
    static int printedNotices;
    static string printedHelp = "";

    static void Main()
    {
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        foreach (Type type in Assembly.LoadFrom("FleecaBankingSystem.dll").GetExportedTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
        {
            Activator.CreateInstance(type);
        }
        Report();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (args.Length > 0) { Run(args); }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
            {
                Console.WriteLine("bad command: " + line);
            }
        }
        GameHost.Abort();
    }

    static void Run(string[] args)
    {
        switch (args[0])
        {
            case "frames":
                for (int i = int.Parse(args[1]); i > 0; i--) { Frame(); }
                break;
            case "wait":
                Game.GameTime += int.Parse(args[1]);
                Frame();
                break;
            case "goto":
                Game.Player.Character.Position = Vector(args, 1);
                break;
            case "prop":
                World.CreateProp(new Model(args[1]), Vector(args, 2), false, false).Heading = Number(args[5]);
                break;
            case "money":
                Game.Player.Money = int.Parse(args[1]);
                break;
            case "press":
                GameHost.Press((Control)Enum.Parse(typeof(Control), args[1], true));
                break;
            case "click":
                GameHost.Click(Number(args[1]), Number(args[2]));
                break;
            case "call":
                CustomiFruit.Dial(string.Join(" ", args.Skip(1)));
                break;
            case "screen":
                Screen();
                break;
            default:
                throw new ArgumentException();
        }
    }

    static void Frame()
    {
        GameHost.RunFrame();
        Report();
    }

    static void Report()
    {
        foreach (string notice in GameHost.Notices.Skip(printedNotices)) { Console.WriteLine("notice: " + notice); }
        printedNotices = GameHost.Notices.Count;
        if (GameHost.Frame.HelpText != printedHelp) { Console.WriteLine("help: " + (GameHost.Frame.HelpText == "" ? "(none)" : GameHost.Frame.HelpText)); }
        printedHelp = GameHost.Frame.HelpText;
    }

    static void Screen()
    {
        Ped player = Game.Player.Character;
        Console.WriteLine($"time {Game.GameTime} ms, player at {player.Position} heading {player.Heading:0}{(player.WalkTarget != null ? " walking" : "")}, cash ${Game.Player.Money}");
        Console.WriteLine("props: " + string.Join(", ", World.Props.Select(p => p.Handle + " at " + p.Position)));
        if (GameHost.Frame.HelpText != "") { Console.WriteLine("help: " + GameHost.Frame.HelpText); }
        if (GameHost.Frame.CursorShown) { Console.WriteLine("cursor shown"); }
        foreach (Vector3 marker in GameHost.Frame.Markers) { Console.WriteLine("marker at " + marker); }
        foreach (var rect in GameHost.Frame.Rects) { Console.WriteLine($"rect {rect.X:0.000} {rect.Y:0.000} size {rect.Width:0.000} {rect.Height:0.000} #{rect.Color.ToArgb():X8}"); }
        foreach (var text in GameHost.Frame.Texts) { Console.WriteLine($"text {text.X:0.000} {text.Y:0.000} {text.Text}"); }
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static Vector3 Vector(string[] args, int first) => new Vector3(Number(args[first]), Number(args[first + 1]), Number(args[first + 2]));
}
