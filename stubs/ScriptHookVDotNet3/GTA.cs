// Stand-in for the GTA API of ScriptHookVDotNet v3. The game engine behind it is not rebuilt:
// this holds only the members that FleecaBankingSystem calls, and just enough game state for
// that code to run. GameHost is the game's side: it runs a frame, aborts the scripts, and keeps
// the controls, the cursor, a record of what the last frame drew and the feed notices.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA.Math;
using GTA.Native;

namespace GTA.Math
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero => new Vector3();

        public float DistanceTo(Vector3 other)
        {
            return (float)System.Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
        }

        public override string ToString() => $"{X:0.00} {Y:0.00} {Z:0.00}";
    }
}

namespace GTA.UI
{
    public static class Notification
    {
        public static void Show(string message) { GameHost.Notices.Add(message); }
    }
}

namespace GTA
{
    public enum Control
    {
        Context, CursorX, CursorY, CursorAccept, CursorScrollUp, CursorScrollDown, FrontendAccept, FrontendDelete,
        SelectWeaponUnarmed, SelectWeaponMelee, SelectWeaponShotgun, SelectWeaponHeavy, SelectWeaponSpecial,
        SelectWeaponHandgun, SelectWeaponSmg, SelectWeaponAutoRifle, SelectWeaponSniper
    }

    public enum WeaponHash { Unarmed }
    public enum PedHash { }
    public enum VehicleHash { }
    public enum MarkerType { VerticalCylinder }
    public enum WindowTitle { CELL_EMAIL_BOD }

    public abstract class Script
    {
        public event EventHandler Tick;
        public event EventHandler Aborted;

        protected Script() { GameHost.Scripts.Add(this); }

        // Scripts share the game's thread here, and models and dictionaries load at once, so
        // there is nothing to wait for.
        public static void Yield() { }
        public static void Wait(int ms) { }

        internal void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }
        internal void RaiseAborted() { Aborted?.Invoke(this, EventArgs.Empty); }
    }

    public struct Model
    {
        public Model(int hash) { Hash = hash; }
        public Model(string name) : this(GameHost.Joaat(name)) { }
        public Model(PedHash hash) : this((int)hash) { }
        public Model(VehicleHash hash) : this((int)hash) { }

        public int Hash { get; }
        /// <summary>
        /// Any nonzero hash counts as a model in the game's files here, unlike the game, which
        /// looks the model up. So any name passed to new Model(string) is valid and loaded.
        /// </summary>
        public bool IsInCdImage => Hash != 0;
        public bool IsValid => Hash != 0;
        public bool IsLoaded => true;

        public bool Request(int timeout) => IsValid;
        public void MarkAsNoLongerNeeded() { }
    }

    public abstract class Entity
    {
        public int Handle { get; internal set; }
        public Model Model { get; internal set; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public Vector3 Rotation => new Vector3(0f, 0f, Heading);

        // X is to the entity's right and Y ahead of it; a heading of 0 faces +Y.
        public Vector3 GetOffsetPosition(Vector3 offset)
        {
            double angle = Heading * System.Math.PI / 180;
            float cos = (float)System.Math.Cos(angle), sin = (float)System.Math.Sin(angle);
            return new Vector3(Position.X + offset.X * cos - offset.Y * sin, Position.Y + offset.X * sin + offset.Y * cos, Position.Z + offset.Z);
        }
    }

    public class Prop : Entity
    {
        public void Delete() { World.Props.Remove(this); }
    }

    public class Ped : Entity
    {
        public WeaponCollection Weapons { get; } = new WeaponCollection();
        // The point the ped walks to, at WalkSpeed metres a second; null when standing.
        public Vector3? WalkTarget { get; set; }
        public float WalkSpeed { get; set; }
    }

    public class WeaponCollection
    {
        public WeaponHash Current { get; private set; }

        /// <summary>
        /// This always succeeds here, even for a weapon the ped lacks. In the game, Select gives
        /// false when the ped does not have the weapon.
        /// </summary>
        public bool Select(WeaponHash weapon) { Current = weapon; return true; }
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();
        public int Money { get; set; }
    }

    public static class Game
    {
        public static int GameTime { get; set; }
        public static Player Player { get; internal set; } = new Player();

        public static bool IsControlJustPressed(Control control) => !GameHost.ControlsDisabled && GameHost.Pressed.Contains(control);
        public static bool IsDisabledControlJustPressed(Control control) => GameHost.Pressed.Contains(control);
        public static void DisableAllControlsThisFrame() { GameHost.ControlsDisabled = true; }

        public static float GetDisabledControlValueNormalized(Control control)
        {
            return control == Control.CursorX ? GameHost.CursorX : control == Control.CursorY ? GameHost.CursorY : 0f;
        }

        // There is no on-screen keyboard to type into here, so the text is left as given.
        public static string GetUserInput(WindowTitle title, string defaultText, int maxLength) => defaultText;
    }

    public static class World
    {
        public static List<Prop> Props { get; } = new List<Prop>();

        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround)
        {
            // dynamic and placeOnGround are ignored, so the prop keeps the given height, where the
            // game would set it on the ground when asked.
            Prop prop = new Prop { Handle = ++GameHost.LastHandle, Model = model, Position = position };
            Props.Add(prop);
            return prop;
        }

        // The ground is flat at height 0.
        public static float GetGroundHeight(Vector3 position) => 0f;

        public static void DrawMarker(MarkerType type, Vector3 position, Vector3 direction, Vector3 rotation, Vector3 scale, Color color)
        {
            GameHost.Frame.Markers.Add(position);
        }
    }

    /// <summary>What one frame drew.</summary>
    public class FrameRecord
    {
        public List<(string Text, float X, float Y)> Texts = new List<(string, float, float)>();
        public List<(float X, float Y, float Width, float Height, Color Color)> Rects = new List<(float, float, float, float, Color)>();
        public List<Vector3> Markers = new List<Vector3>();
        public string HelpText = "";
        public bool CursorShown;
    }

    /// <summary>The game's side: the frame loop, the input and what the natives act on.</summary>
    public static class GameHost
    {
        public const int FrameTime = 33;
        public const int SceneLength = 3000;
        public static List<Script> Scripts = new List<Script>();
        public static List<string> Notices = new List<string>();
        public static FrameRecord Frame = new FrameRecord();
        public static HashSet<Control> Pressed = new HashSet<Control>();
        public static HashSet<Control> NextPressed = new HashSet<Control>();
        public static bool ControlsDisabled;
        public static float CursorX = 0.5f, CursorY = 0.5f;
        internal static int LastHandle;
        static HashSet<string> animDicts = new HashSet<string>();
        static List<int> sceneStarts = new List<int>();
        static string pendingText = "";

        public static void Press(Control control) { NextPressed.Add(control); }

        public static void Click(float x, float y)
        {
            CursorX = x;
            CursorY = y;
            Press(Control.CursorAccept);
        }

        /// <summary>Ticks every live script, then moves game time on and the walking player.</summary>
        public static void RunFrame()
        {
            Pressed = NextPressed;
            NextPressed = new HashSet<Control>();
            ControlsDisabled = false;
            Frame = new FrameRecord();
            foreach (Script script in Scripts.ToArray()) { script.RaiseTick(); }
            Game.GameTime += FrameTime;

            Ped player = Game.Player.Character;
            if (player.WalkTarget is Vector3 target)
            {
                float step = player.WalkSpeed * FrameTime / 1000f, left = player.Position.DistanceTo(target);
                if (left <= step) { player.Position = target; player.WalkTarget = null; }
                else
                {
                    Vector3 at = player.Position;
                    player.Position = new Vector3(at.X + (target.X - at.X) * step / left, at.Y + (target.Y - at.Y) * step / left, at.Z + (target.Z - at.Z) * step / left);
                }
            }
        }

        public static void Abort()
        {
            foreach (Script script in Scripts.ToArray()) { script.RaiseAborted(); }
            Scripts.Clear();
        }

        /// <summary>A new game: no scripts, props, notices or input, and a player at the origin.</summary>
        public static void Reset()
        {
            Scripts.Clear();
            Notices.Clear();
            World.Props.Clear();
            animDicts.Clear();
            sceneStarts.Clear();
            NextPressed.Clear();
            Frame = new FrameRecord();
            Game.GameTime = 0;
            Game.Player = new Player();
        }

        /// <summary>Jenkins' one-at-a-time hash of the lower-cased name.</summary>
        public static int Joaat(string name)
        {
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return (int)hash;
        }

        internal static object Native(Hash hash, InputArgument[] args)
        {
            float F(int i) => Convert.ToSingle(args[i].Value);
            switch (hash)
            {
                case Hash.VDIST2:
                    return (F(0) - F(3)) * (F(0) - F(3)) + (F(1) - F(4)) * (F(1) - F(4)) + (F(2) - F(5)) * (F(2) - F(5));
                case Hash.GET_HASH_KEY:
                    return Joaat((string)args[0].Value);
                case Hash.GET_CLOSEST_OBJECT_OF_TYPE:
                    Vector3 from = new Vector3(F(0), F(1), F(2));
                    Prop closest = World.Props.Where(p => p.Model.Hash == (int)args[4].Value && p.Position.DistanceTo(from) <= F(3))
                        .OrderBy(p => p.Position.DistanceTo(from)).FirstOrDefault();
                    return closest?.Handle ?? 0;
                case Hash.REQUEST_ANIM_DICT:
                    animDicts.Add((string)args[0].Value);
                    return null;
                case Hash.HAS_ANIM_DICT_LOADED:
                    return animDicts.Contains((string)args[0].Value);
                case Hash.CREATE_SYNCHRONIZED_SCENE:
                    sceneStarts.Add(Game.GameTime);
                    return sceneStarts.Count;
                // Each scene's phase rises evenly from 0 at its creation to 1 after SceneLength
                // ms, whatever its animation, while in the game the phase follows the animation's
                // length. An id that was never created gives 0.
                case Hash.GET_SYNCHRONIZED_SCENE_PHASE:
                    int scene = (int)args[0].Value;
                    return scene < 1 || scene > sceneStarts.Count ? 0f : System.Math.Min(1f, (Game.GameTime - sceneStarts[scene - 1]) / (float)SceneLength);
                case Hash.TASK_GO_TO_COORD_ANY_MEANS:
                    ((Ped)args[0].Value).WalkTarget = new Vector3(F(1), F(2), F(3));
                    ((Ped)args[0].Value).WalkSpeed = F(4);
                    return null;
                // A new task replaces the walk.
                case Hash.TASK_SYNCHRONIZED_SCENE:
                case Hash.CLEAR_PED_TASKS:
                    ((Ped)args[0].Value).WalkTarget = null;
                    return null;
                case Hash.BEGIN_TEXT_COMMAND_THEFEED_POST:
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP:
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT:
                    pendingText = "";
                    return null;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    pendingText += (string)args[0].Value;
                    return null;
                case Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT:
                    Notices.Add($"{args[5].Value} | {args[4].Value}: {pendingText}");
                    return Notices.Count;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
                    Frame.HelpText = pendingText;
                    return null;
                case Hash.END_TEXT_COMMAND_DISPLAY_TEXT:
                    Frame.Texts.Add((pendingText, F(0), F(1)));
                    return null;
                case Hash.DRAW_RECT:
                    Frame.Rects.Add((F(0), F(1), F(2), F(3), Color.FromArgb((int)args[7].Value, (int)args[4].Value, (int)args[5].Value, (int)args[6].Value)));
                    return null;
                case Hash.SET_MOUSE_CURSOR_THIS_FRAME:
                    Frame.CursorShown = true;
                    return null;
                // Natives not handled above, such as attaching entities, bone lookup, sounds and
                // entity animations, do nothing here and return null, so a typed call of a number
                // gives 0.
                default:
                    return null;
            }
        }
    }
}

namespace GTA.Native
{
    public enum Hash
    {
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, ATTACH_ENTITY_TO_ENTITY, BEGIN_TEXT_COMMAND_DISPLAY_HELP,
        BEGIN_TEXT_COMMAND_DISPLAY_TEXT, BEGIN_TEXT_COMMAND_THEFEED_POST, CLEAR_PED_TASKS, CREATE_SYNCHRONIZED_SCENE,
        DRAW_RECT, END_TEXT_COMMAND_DISPLAY_HELP, END_TEXT_COMMAND_DISPLAY_TEXT, END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
        GET_CLOSEST_OBJECT_OF_TYPE, GET_HASH_KEY, GET_PED_BONE_INDEX, GET_SYNCHRONIZED_SCENE_PHASE, HAS_ANIM_DICT_LOADED,
        PLAY_SOUND_FRONTEND, PLAY_SYNCHRONIZED_ENTITY_ANIM, REQUEST_ANIM_DICT, SET_MOUSE_CURSOR_THIS_FRAME,
        SET_TEXT_CENTRE, SET_TEXT_SCALE, TASK_GO_TO_COORD_ANY_MEANS, TASK_SYNCHRONIZED_SCENE,
        TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME, VDIST2
    }

    public class InputArgument
    {
        public object Value { get; private set; }

        public static implicit operator InputArgument(int value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(float value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(bool value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(string value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(Entity value) => new InputArgument { Value = value };
    }

    public static class Function
    {
        public static void Call(Hash hash, params InputArgument[] args) { GameHost.Native(hash, args); }

        // An entity comes back as the world's prop for the handle, or null for 0.
        public static T Call<T>(Hash hash, params InputArgument[] args)
        {
            object result = GameHost.Native(hash, args);
            if (typeof(T) == typeof(Prop)) { return (T)(object)World.Props.Find(p => p.Handle == (int)result); }
            return result == null ? default(T) : (T)Convert.ChangeType(result, typeof(T));
        }
    }
}
