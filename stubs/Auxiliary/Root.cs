// STAND-IN: this library stands in for the game maker's own Auxiliary UI and phase library, which
// no registry serves. It is written from the game's calls alone and holds only what the game uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Auxiliary
{
    public struct Resolution
    {
        public int Width;
        public int Height;

        public Resolution(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public enum ModifierKey { Alt, Control, Shift }

    /// <summary>
    /// Marks a field of the game class that SaveSettings writes and Init reads back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ApplicationWideSettingAttribute : Attribute
    {
    }

    /// <summary>
    /// Holds the phase stack, the input states of this and the last frame, and the drawing state
    /// that Primitives uses.
    /// </summary>
    public static class Root
    {
        public static List<GamePhase> PhaseStack = new List<GamePhase>();
        public static KeyboardState Keyboard_NewState;
        public static KeyboardState Keyboard_OldState;
        public static MouseState Mouse_NewState;
        public static MouseState Mouse_OldState;
        public static bool WasMouseLeftClick;
        public static bool WasMouseRightClick;
        public static bool WasMouseMiddleClick;
        public static Vector2 DISPLAY_DisplayFPSCounterWhere;
        /// <summary>
        /// Only a flag here: the stand-in loads no extra-large textures at all.
        /// </summary>
        public static bool EXECUTE_DoNotLoadXXLTextures;

        internal static SpriteBatch SpriteBatch;
        internal static Texture2D Pixel;
        private static Game game;
        private static GraphicsDeviceManager graphics;
        private static int framesThisSecond;
        private static int framesPerSecond;
        private static double secondsCounted;

        public static int ScreenWidth { get { return graphics.PreferredBackBufferWidth; } }
        public static int ScreenHeight { get { return graphics.PreferredBackBufferHeight; } }

        public static bool IsFullscreen
        {
            get { return graphics.IsFullScreen; }
            set
            {
                graphics.IsFullScreen = value;
                graphics.ApplyChanges();
            }
        }

        public static void Init(Game game, SpriteBatch spriteBatch, GraphicsDeviceManager graphics, Resolution resolution, bool fullscreen)
        {
            Root.game = game;
            Root.graphics = graphics;
            SpriteBatch = spriteBatch;
            graphics.PreferredBackBufferWidth = resolution.Width;
            graphics.PreferredBackBufferHeight = resolution.Height;
            graphics.IsFullScreen = fullscreen;
            graphics.ApplyChanges();
            Library.FontTahomaSmall = game.Content.Load<SpriteFont>("Fonts/TahomaSmall");
            Library.FontTahomaNormal = game.Content.Load<SpriteFont>("Fonts/TahomaNormal");
            Library.FontTahomaNormalBold = game.Content.Load<SpriteFont>("Fonts/TahomaNormalBold");
            Library.FontTahomaBig = game.Content.Load<SpriteFont>("Fonts/TahomaBig");
            Pixel = new Texture2D(game.GraphicsDevice, 1, 1);
            Pixel.SetData(new[] { Color.White });
            if (File.Exists(SettingsFile))
            {
                foreach (string line in File.ReadAllLines(SettingsFile))
                {
                    string[] parts = line.Split('=', 2);
                    FieldInfo field = game.GetType().GetField(parts[0]);
                    if (parts.Length == 2 && field != null && field.IsDefined(typeof(ApplicationWideSettingAttribute)))
                        field.SetValue(game, Convert.ChangeType(parts[1], field.FieldType, CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// One "Name=value" line per setting field that holds a value, in the user's application-data
        /// folder under the game class's name.
        /// </summary>
        private static string SettingsFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), game.GetType().Name, "settings.txt"); }
        }

        public static void SaveSettings()
        {
            List<string> lines = new List<string>();
            foreach (FieldInfo field in game.GetType().GetFields())
            {
                object value = field.GetValue(game);
                if (field.IsDefined(typeof(ApplicationWideSettingAttribute)) && value != null)
                    lines.Add(field.Name + "=" + Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllLines(SettingsFile, lines);
        }

        /// <summary>
        /// Initializes the phase, then puts it on top of the stack.
        /// </summary>
        public static void PushPhase(GamePhase phase)
        {
            phase.Initialize(game);
            PhaseStack.Add(phase);
        }

        public static void PopFromPhase()
        {
            PhaseStack.RemoveAt(PhaseStack.Count - 1);
        }

        /// <summary>
        /// Reads input, updates only the top phase, then removes every phase marked by Destruct.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            Keyboard_OldState = Keyboard_NewState;
            Keyboard_NewState = Keyboard.GetState();
            Mouse_OldState = Mouse_NewState;
            Mouse_NewState = Mouse.GetState();
            WasMouseLeftClick = Mouse_NewState.LeftButton == ButtonState.Pressed && Mouse_OldState.LeftButton == ButtonState.Released;
            WasMouseRightClick = Mouse_NewState.RightButton == ButtonState.Pressed && Mouse_OldState.RightButton == ButtonState.Released;
            WasMouseMiddleClick = Mouse_NewState.MiddleButton == ButtonState.Pressed && Mouse_OldState.MiddleButton == ButtonState.Released;
            if (PhaseStack.Count > 0)
                PhaseStack[PhaseStack.Count - 1].Update(game, (float)gameTime.ElapsedGameTime.TotalSeconds);
            PhaseStack.RemoveAll(phase => phase.Destructed);
        }

        /// <summary>
        /// Draws every phase, bottom first, so overlays land over the phases beneath them.
        /// </summary>
        public static void DrawPhase(GameTime gameTime)
        {
            foreach (GamePhase phase in PhaseStack.ToArray())
                phase.Draw(SpriteBatch, game, (float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// Root's own layer: the frames-per-second counter.
        /// </summary>
        public static void Draw(GameTime gameTime)
        {
            framesThisSecond++;
            secondsCounted += gameTime.ElapsedGameTime.TotalSeconds;
            if (secondsCounted >= 1)
            {
                framesPerSecond = framesThisSecond;
                framesThisSecond = 0;
                secondsCounted = 0;
            }
            Primitives.DrawSingleLineText("FPS: " + framesPerSecond, DISPLAY_DisplayFPSCounterWhere, Color.Gray, Library.FontTahomaSmall);
        }

        public static bool IsMouseOver(Rectangle rectangle)
        {
            return rectangle.Contains(Mouse_NewState.X, Mouse_NewState.Y);
        }

        /// <summary>
        /// True in the frame the key goes down while every given modifier is held, left or right.
        /// </summary>
        public static bool WasKeyPressed(Keys key, params ModifierKey[] modifiers)
        {
            if (!Keyboard_NewState.IsKeyDown(key) || Keyboard_OldState.IsKeyDown(key))
                return false;
            foreach (ModifierKey modifier in modifiers)
            {
                bool held = modifier == ModifierKey.Alt ? Keyboard_NewState.IsKeyDown(Keys.LeftAlt) || Keyboard_NewState.IsKeyDown(Keys.RightAlt)
                    : modifier == ModifierKey.Control ? Keyboard_NewState.IsKeyDown(Keys.LeftControl) || Keyboard_NewState.IsKeyDown(Keys.RightControl)
                    : Keyboard_NewState.IsKeyDown(Keys.LeftShift) || Keyboard_NewState.IsKeyDown(Keys.RightShift);
                if (!held)
                    return false;
            }
            return true;
        }
    }
}
