/*
 * Menu entry with up to four texture slots, each drawn as a quad scaled by its size and moved to
 * its position, with an optional sine-based pulsing scale. Positions and sizes have default arrays
 * plus per-language copies keyed by the static LocalizedString. The TexturePositions and
 * TextureSizes getters return the set for the current language and build it from the defaults when
 * it is missing. Render picks slots from State, Animate advances the pulse timer and Dispose frees
 * loaded textures. The read constructor loads each texture as it reads the slot, and Write emits
 * the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base3DWrappers;
using EvteLor.Definitions.MadShaders;
using Utilities;

namespace GameObjectCollections.Menu
{
    public class GameMenuItem
    {
        /// <summary>
        /// Static, so setting it switches the language for every menu item at once. Null or empty
        /// selects the default arrays.
        /// </summary>
        public static string LocalizedString = null;
        public Vector2Class CursorPosition = new Vector2Class(0, 0);

        /// <summary>
        /// Null entries mark empty slots. Write uses this array to decide which slots to save.
        /// </summary>
        Vector2Class[] DefaultTexturePositions = new Vector2Class[4];
        public Dictionary<string, Vector2Class[]> LocalizedTexturePositions = new Dictionary<string, Vector2Class[]>();

        Vector2Class[] DefaultTextureSizes = new Vector2Class[4];
        public Dictionary<string, Vector2Class[]> LocalizedTextureSizes = new Dictionary<string, Vector2Class[]>();

        /// <summary>
        /// Shared by all items and overwritten on each slot draw.
        /// </summary>
        private static MatrixClass RenderMatrix = MatrixClass.Create();

        public string[] TextureNames = new string[4];
        /// <summary>
        /// -1 means no texture, and Render skips any slot whose id is negative.
        /// </summary>
        public int[] Textures = new int[] { -1, -1, -1, -1 };
        public bool Locked;
        public bool Disabled;
        public bool Pulsate;
        public float MaxPulsate = 1.3f; // scaling factor
        public float PulsateInterval= 3.0f; // time in seconds
        private float PulsateTimer;

        public Vector2Class[] TextureSizes
        {
            get
            {
                if (String.IsNullOrEmpty(LocalizedString))
                    return DefaultTextureSizes;

                // The first access for a language copies the defaults into a new array, turning an
                // empty (null) slot into (1,1). The copy is then cached and will also be saved by
                // Write.
                if (!LocalizedTextureSizes.ContainsKey(LocalizedString))
                {
                    LocalizedTextureSizes[LocalizedString] = new Vector2Class[DefaultTextureSizes.Length];
                    for (int i = 0; i < DefaultTextureSizes.Length; i++)
                        if (DefaultTextureSizes[i] == null)
                            LocalizedTextureSizes[LocalizedString][i] = new Vector2Class(1, 1);
                        else
                            LocalizedTextureSizes[LocalizedString][i] = new Vector2Class(DefaultTextureSizes[i]);
                }
                return LocalizedTextureSizes[LocalizedString];
            }
        }
        public Vector2Class[] TexturePositions
        {
            get
            {
                if (String.IsNullOrEmpty(LocalizedString))
                    return DefaultTexturePositions;

                // Same on-demand copy as TextureSizes, with (1,1) standing in for empty slots.
                if (!LocalizedTexturePositions.ContainsKey(LocalizedString))
                {
                    LocalizedTexturePositions[LocalizedString] = new Vector2Class[DefaultTexturePositions.Length];
                    for (int i = 0; i < DefaultTexturePositions.Length; i++)
                        if (DefaultTexturePositions[i] == null)
                            LocalizedTexturePositions[LocalizedString][i] = new Vector2Class(1, 1);
                        else
                            LocalizedTexturePositions[LocalizedString][i] = new Vector2Class(DefaultTexturePositions[i]);
                }
                return LocalizedTexturePositions[LocalizedString];
            }
        }
        /// <summary>
        /// Keeps the timer in the range (0, PulsateInterval]. For example, with an interval of 3, a
        /// timer of 2.5 plus 1.0 elapsed gives 3.5, which wraps to 0.5.
        /// </summary>
        public void Animate(float SecondsElapsed)
        {
            if (Pulsate)
            {
                PulsateTimer += SecondsElapsed;
                while (PulsateTimer > PulsateInterval)
                    PulsateTimer -= PulsateInterval;
            }
        }

        public enum States
        {
            Standard,
            Highlighted_Locked,
            Highlighted_Unlocked,
            Highlighted_ExtraTex,
        }
        public string Name;
        public States State;

        public GameMenuItem(GameObjects.GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;
        }

        public void Render(ShaderInfo Shader)
        {
            if (Disabled)
                return;

            switch (State)
            {
                // Slot 0 may pulse. Slots 2 and 3 are drawn with ambient 0x80 per channel, then
                // ambient returns to 0xff before slot 1 is drawn.
                case States.Highlighted_Locked:
                    Render(Shader, 0, Pulsate);
                    
                    Shader.MaterialStruct.Ambient.SetValue(0x80, 0x80, 0x80);
                    Render(Shader, 2, false);
                    Render(Shader, 3, false);
                    Shader.MaterialStruct.Ambient.SetValue(0xff, 0xff, 0xff);
                    Render(Shader, 1, false);
                    break;

                // Slots 0 and 2 may pulse, slot 3 is drawn unscaled, and slot 1 is not drawn.
                case States.Highlighted_Unlocked:
                    Render(Shader, 0, Pulsate);
                    Render(Shader, 2, Pulsate);
                    Render(Shader, 3, false);
                    break;

                case States.Standard:
                    Render(Shader, 0, false);
                    break;

                // Highlighted_ExtraTex and any other value draw only slot 0, the same as Standard.
                default:
                    Render(Shader, 0, false);
                    break;
            }
        }
        private void Render(ShaderInfo Shader, int index, bool Pulsate)
        {
            Shader.TextureID = Textures[index];
            if (Shader.TextureID < 0)
                return;

            if (Pulsate)
            {
                // The scale swings between 1 and MaxPulsate once per interval. With MaxPulsate
                // 1.3: a timer of 0 gives 1.15, a quarter interval gives 1.3 and three quarters
                // gives 1.0.
                float scale = 1 + (MaxPulsate - 1) * (0.5f + 0.5f * FloatMath.Sin(2 * FloatMath.PI * PulsateTimer / PulsateInterval));
                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(scale * TextureSizes[index].X, scale * TextureSizes[index].Y, 1);
            }
            else
            {
                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(TextureSizes[index].X,   TextureSizes[index].Y, 1);
            }
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(TexturePositions[index].X, TexturePositions[index].Y, 0);
            // Combines the slot's size scaling and position translation into the shared
            // RenderMatrix.
            RenderMatrix.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);

            GameInstance.RenderController.Render(Shader, RenderMatrix);
            // Left at -1 after each draw, the same "no texture" value used in Textures.
            Shader.TextureID = -1;
        }

        public void Dispose()
        {
            // Frees only the slots that have a name, which are the slots the read constructor
            // loaded.
            for (int i = 0; i < TextureNames.Length; i++)
                if (!String.IsNullOrEmpty(TextureNames[i]))
                {
                    GameInstance.RenderController.FreeTexture(Textures[i]);
                    Textures[i] = -1;
                }
        }

        GameObjects.GameInstance GameInstance;

        public GameMenuItem(GameObjects.GameInstance GameInstance, System.IO.BinaryReader breader)
        {
            this.GameInstance = GameInstance;

            Name = breader.ReadString();
            Utilities.SerialUtilities.ReadVector2(breader, CursorPosition);
            // Each of the four slots starts with a flag. A set flag is followed by name, position
            // and size, and the texture is loaded at once.
            for (int i = 0; i < TextureNames.Length; i++)
                if (breader.ReadBoolean())
                {
                    TextureNames[i] = breader.ReadString();
                    DefaultTexturePositions[i] = Utilities.SerialUtilities.ReadVector2(breader);
                    DefaultTextureSizes[i] = Utilities.SerialUtilities.ReadVector2(breader);
                    string TextureName = TextureNames[i];
                    Textures[i] = GameInstance.RenderController.LoadStandardTexture(ref TextureName, 1);
                }
            // The interval and maximum scale are stored only when pulsing is on. Otherwise the
            // field defaults of 3.0 and 1.3 stay.
            Pulsate = breader.ReadBoolean();
            if (Pulsate)
            {
                PulsateInterval = breader.ReadSingle();
                MaxPulsate = breader.ReadSingle();
            }
            // Each localized table is a count followed by that many pairs of language name and
            // Vector2 array.
            int count = breader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string Language = breader.ReadString();
                LocalizedTexturePositions[Language] = Utilities.SerialUtilities.ReadVector2Array(breader);
            }
            count = breader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string Language = breader.ReadString();
                LocalizedTextureSizes[Language] = Utilities.SerialUtilities.ReadVector2Array(breader);
            }
        }
        public void Write(System.IO.BinaryWriter bwriter)
        {
            bwriter.Write(Name);
            SerialUtilities.Write(bwriter, CursorPosition);
            // A slot is saved when its default position is set, in the layout the read constructor
            // expects: flag, name, position, size.
            for (int i = 0; i < TextureNames.Length; i++)
                if (DefaultTexturePositions[i] == null)
                    bwriter.Write(false);
                else
                {
                    bwriter.Write(true);
                    bwriter.Write(TextureNames[i]);

                    SerialUtilities.Write(bwriter, DefaultTexturePositions[i]);
                    SerialUtilities.Write(bwriter, DefaultTextureSizes[i]);
                }
            bwriter.Write(Pulsate);
            if (Pulsate)
            {
                bwriter.Write(PulsateInterval);
                bwriter.Write(MaxPulsate);
            }
            // Includes any language sets that the getters created on demand.
            bwriter.Write(LocalizedTexturePositions.Count);
            foreach (var v in LocalizedTexturePositions.Keys)
            {
                bwriter.Write(v);
                SerialUtilities.Write(bwriter, LocalizedTexturePositions[v]);
            }

            bwriter.Write(LocalizedTextureSizes.Count);
            foreach (var v in LocalizedTextureSizes.Keys)
            {
                bwriter.Write(v);
                SerialUtilities.Write(bwriter, LocalizedTextureSizes[v]);
            }
        }
    }
}
