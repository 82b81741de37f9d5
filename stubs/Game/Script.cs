// Stand-in for the script hook's Script base class and the Game, Player and UI statics (GTA
// namespace). The host (Host.cs) raises Tick and KeyUp. Not the real hook.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyUp;

        /// <summary>Kept for the script; the host runs every Tick once a frame.</summary>
        public int Interval { get; set; }

        /// <summary>The stand-in's models load at once, so there is nothing to wait for.</summary>
        public static void Wait(int ms) { }
        public static void Yield() { }

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
        internal void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
    }

    public enum InputMode { MouseAndKeyboard, GamePad }

    public enum Control
    {
        Context, VehAim, MoveUp, MoveDown, MoveLeft, MoveRight, ScriptPadRight, ScriptLB,
        FrontendUp, FrontendDown, FrontendAccept, FrontendCancel,
    }

    public sealed class Player
    {
        internal Player(Ped character) { Character = character; }
        public Ped Character { get; }
    }

    public static class Game
    {
        internal static readonly HashSet<Control> Pressed = new HashSet<Control>();
        internal static readonly HashSet<Control> Disabled = new HashSet<Control>();
        static readonly Dictionary<string, string> labels = new Dictionary<string, string> { { "FEM_CLR", "stand-in game 1.0" } };
        static string help;

        public static Player Player { get; internal set; }
        public static bool IsLoading { get; internal set; }
        public static InputMode CurrentInputMode { get; internal set; }

        internal static void Reset()
        {
            Pressed.Clear();
            Disabled.Clear();
            IsLoading = false;
            CurrentInputMode = InputMode.MouseAndKeyboard;
            help = null;
        }

        /// <summary>A control reads as pressed during the frame after `press`, unless disabled this frame.</summary>
        public static bool IsControlPressed(int group, Control control) => Pressed.Contains(control) && !Disabled.Contains(control);
        public static bool IsControlJustPressed(int group, Control control) => IsControlPressed(group, control);
        public static void DisableControlThisFrame(int group, Control control) => Disabled.Add(control);

        /// <summary>The text of a label; a label the stand-in does not hold reads as its own key.</summary>
        public static string GetGXTEntry(string entry) => labels.TryGetValue(entry, out string text) ? text : entry;

        internal static void ShowHelp(string text)
        {
            if (text == help) return;
            help = text;
            Console.WriteLine(text == null ? "Help cleared." : "Help: " + text);
        }
    }

    public static class UI
    {
        public static void Notify(string message) => Console.WriteLine("Notify: " + message);
    }
}
