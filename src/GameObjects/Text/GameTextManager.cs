/*
 * Draws strings as rows of textured letter quads inside a rectangle, optionally over a background
 * texture. RenderText first calls SetupSpacing, which splits the text into words and lines, wraps
 * at the rectangle's width, and records horizontal centering per line and a vertical centering
 * offset. This layout lives in fields reused across calls. RenderText then walks the lines and
 * renders each visible letter. Fonts and background textures are loaded on first use, cached by
 * name, and freed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using System.IO;
using EvteLor.Definitions;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadCamera;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadFont;
using Base3DWrappers;

namespace GameObjects.Text
{
    public class GameTextManager
    {
        GameInstance GameInstance;

        EvteLor.Definitions.MadShaders.ShaderInfo LetterShader;
        EvteLor.Definitions.MadShaders.ShaderInfo BackgroundShader;
        /// <summary>
        /// Each font name maps to its parsed font and the texture id the render controller returned
        /// for it.
        /// </summary>
        private Dictionary<EntityNameStruct, KeyValuePair<FontInfo, int>> LoadedFonts =
            new Dictionary<EntityNameStruct, KeyValuePair<FontInfo, int>>();

        private Dictionary<string, int> LoadedTextures = new Dictionary<string, int>();


        //values used for deciphering formatted text
        private ExtendableArray<float> LineXOffsets = new ExtendableArray<float>(50);
        /// <summary>
        /// This is the layout cursor: X is the width used on the current line, and Y is the top of
        /// the current line, growing by one letter height per line.
        /// </summary>
        private Vector2Class Cursor = new Vector2Class();
        private float LineYOffset;
        private ExtendableArray<int> SubWord = new ExtendableArray<int>(50);
        private ExtendableArray<int> TempWord = new ExtendableArray<int>(50);


        private ExtendableArray<int> CurrentWord = new ExtendableArray<int>(50);
        /// <summary>
        /// Each laid-out line holds letter indices and -1 space markers. Inner arrays are cleared
        /// and reused, not discarded.
        /// </summary>
        private ExtendableArray<ExtendableArray<int>> LineText;

        public GameTextManager(GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;

            this.LetterShader = new ShaderInfo();
            this.LetterShader.Effect = StandardShaders.Letter;
            this.LetterShader.LightingOn = false;
            this.LetterShader.MaterialStruct.Ambient.SetAs_Red();
            this.LetterShader.MeshPrimitive = MadPrimitives.Plane;
            this.LetterShader.Pass = 0;
            this.LetterShader.ZBuffer = ZBuffer.DepthEnable;
            
            this.LetterShader.Extra_Floats_Keys = new List<string>();
            this.LetterShader.Extra_Floats_Values = new List<float>();
            this.LetterShader.Extra_Floats_Keys.Add("Letter"); this.LetterShader.Extra_Floats_Values.Add(-1);
            this.LetterShader.Extra_Floats_Keys.Add("AlphabetSize"); this.LetterShader.Extra_Floats_Values.Add(-1);

            this.LetterShader.Initialize(GameInstance.RenderController);

            this.LetterShader.AlphaTest = 0.0f;
            this.LetterShader.CullMode = CullMode.CullNone;

            this.BackgroundShader = new ShaderInfo();
            this.BackgroundShader.Effect = StandardShaders.Generic_1_TextureAlpha;
            this.BackgroundShader.LightingOn = false;
            this.BackgroundShader.MaterialStruct.Ambient.SetAs_White();
            this.BackgroundShader.MeshPrimitive = MadPrimitives.Plane;
            this.BackgroundShader.Pass = 0;
            this.BackgroundShader.CullMode = CullMode.CullNone;
            this.BackgroundShader.ZBuffer = ZBuffer.DepthEnable;
            this.BackgroundShader.Initialize(GameInstance.RenderController);

            // Filling then clearing leaves Count at zero while the base array keeps ten empty
            // inner arrays for AddLine to reuse.
            LineText = new ExtendableArray<ExtendableArray<int>>(10);
            for (int i = 0; i < LineText.BaseArray.Length; i++)
            {
                LineText.Add(new ExtendableArray<int>(50));
            }
            LineText.Clear();
        }



        static MatrixClass RenderWorld = MatrixClass.Create();
        static Vector2Class RenderCursor = new Vector2Class();

        private void BackgroundRender(Vector2Class Location, Vector2Class Size, int TextureID)
        {
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(Size.X, Size.Y, 1);
            // The plane is scaled to Size and its center is placed half a size right of and below
            // Location, treating Location as the top-left corner with Y decreasing downward.
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(Location.X + Size.X / 2, Location.Y - Size.Y / 2, 0);

            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);

            this.BackgroundShader.TextureID = TextureID;
            this.BackgroundShader.AlphaTest = 0.1f;
            this.GameInstance.RenderController.Render(this.BackgroundShader, RenderWorld);
        }

        public void RenderText(string Text, string BGTexture, EntityNameStruct FontName,
            Vector2Class Location, Vector2Class Size, Vector2Class LetterSize, bool Indent_X, bool Indent_Y, ColorClass Color)
        {
            //for consistency, convert all newlines
            Text = Text.Replace("\r\n", "\n");
            Text = Text.Replace("\r", "\n");

            //draw rectangle
            if (!string.IsNullOrEmpty(BGTexture))
            {
                // The background is drawn even when Text is empty; its texture is loaded once per
                // name.
                if (!this.LoadedTextures.ContainsKey(BGTexture))
                {
                    this.LoadedTextures[BGTexture] = this.GameInstance.RenderController.LoadStandardTexture(ref BGTexture, 1);
                }
                BackgroundRender(Location, Size, this.LoadedTextures[BGTexture]);
            }

            //draw string
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }

            if (!this.LoadedFonts.ContainsKey(FontName))
            {
                // A font is read from its content file once, its texture is loaded, and the reader
                // is closed; later calls use the cached pair.
                string FontPath = GameFileUtilities.GetItemFileName(FontName, GameItemTypes.Font, GameInstance);
                BinaryReader breader = this.GameInstance.BinaryContentLoader.LoadContent(FontPath);
                FontInfo Font = new FontInfo(breader);

                this.LoadedFonts[FontName] = new KeyValuePair<FontInfo, int>(
                    Font, 
                    this.GameInstance.RenderController.LoadStandardTexture(ref Font.FontTexture, 1));
                breader.Close();
            }
            LetterShader.MaterialStruct.Ambient.SetValue(Color);
            KeyValuePair<FontInfo, int> kv = this.LoadedFonts[FontName];
            FontInfo CurrentFontInfo = kv.Key;
            // The shader receives the alphabet length; for example, a font covering codes 33 to
            // 126 gives 94.
            this.LetterShader.Extra_Floats_Values[this.LetterShader.Extra_Floats_Keys.IndexOf("AlphabetSize")] = 1 + CurrentFontInfo.AsciiAlphabetEnd - CurrentFontInfo.AsciiAlphabetBegin;
            this.LetterShader.TextureID = this.LoadedFonts[FontName].Value;
            this.SetupSpacing(CurrentFontInfo, Text, Size, LetterSize);

            // Without Indent_Y, the vertical centering from SetupSpacing is discarded and text
            // starts at the top of the rectangle.
            if (!Indent_Y)
            {
                this.LineYOffset = 0;
            }
            // Starting half a letter in puts each quad's edge on Location. LineYOffset is zero or
            // negative and moves the block down.
            GlobalTempValues.RenderThread.TempVector2_1.SetValue(LetterSize.X / 2, this.LineYOffset - LetterSize.Y / 2);
            RenderCursor.SetAs_Add(Location, GlobalTempValues.RenderThread.TempVector2_1);


            int LineNum = 0;
            for (int i = 0; i < this.LineText.Count; i++)
            {
                ExtendableArray<int> Line = LineText[i];
                if (Indent_X)
                {
                    RenderCursor.X = Location.X + LineXOffsets[LineNum] + LetterSize.X / 2;
                }
                else
                {
                    RenderCursor.X = Location.X + LetterSize.X / 2;
                }
                for (int j = 0; j < Line.Count; j++)
                {
                    int ch = Line[j];
                    // Negative entries are space markers: they advance the cursor but draw
                    // nothing.
                    if (ch >= 0)
                    {
                        this.LetterShader.Extra_Floats_Values[this.LetterShader.Extra_Floats_Keys.IndexOf("Letter")] = ch;
                        GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(LetterSize.X, LetterSize.Y, 1);
                        GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(RenderCursor.X, RenderCursor.Y, 0);

                        RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2); 
                        this.GameInstance.RenderController.Render(this.LetterShader, RenderWorld);
                    }
                    RenderCursor.X += GetLetterSpacing(CurrentFontInfo, LetterSize, ch);
                }

                RenderCursor.Y -= LetterSize.Y;
                LineNum++;
            }
        }

        /// <summary>
        /// Returns the advance for one letter: the font's spacing for that letter times the letter
        /// width, or 0.3 of the width for any negative marker (6 units when LetterSize.X is 20).
        /// </summary>
        private float GetLetterSpacing(FontInfo CurrentFontInfo, Vector2Class LetterSize, int Letter)
        {
            if (Letter < 0)
            {
                //If its a space or anything else, move forward this much space
                return 0.3f * LetterSize.X;
            }
            return LetterSize.X * CurrentFontInfo.FontSpacing[Letter];
        }
        /// <summary>
        /// Only characters outside the font's range become markers: an out-of-range space gives -1,
        /// a newline gives -2, and anything else is drawn as '?'. In-range characters return their
        /// offset from AsciiAlphabetBegin; with a range starting at 33, 'A' (65) gives 32.
        /// </summary>
        private int GetLetter(FontInfo CurrentFontInfo, char ch)
        {
            int ascii = ch;
            if (ascii < CurrentFontInfo.AsciiAlphabetBegin || ascii > CurrentFontInfo.AsciiAlphabetEnd)
            {
                if (ch == ' ') { return -1; }
                if (ch == '\n') { return -2; }
                //set to a question mark
                ascii = (int)'?';
            }
            return ascii - CurrentFontInfo.AsciiAlphabetBegin;
        }


        



        /// <summary>
        /// Frees every cached font and background texture and both shaders; the caches still hold
        /// the freed ids afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<FontInfo, int> kv in this.LoadedFonts.Values)
            {
                this.GameInstance.RenderController.FreeTexture(kv.Value);
            }
            foreach (int TextureID in this.LoadedTextures.Values)
            {
                this.GameInstance.RenderController.FreeTexture(TextureID);
            }
            this.LetterShader.TextureID = -1;
            this.LetterShader.Dispose(this.GameInstance.RenderController);

            this.BackgroundShader.TextureID = -1;
            this.BackgroundShader.Dispose(this.GameInstance.RenderController);
        }


        /// <summary>
        /// Places one word on the current line, wrapping as needed, and returns the line it ended
        /// on. Word is changed in place: after a wrap it holds only the unplaced rest, so the
        /// caller's CurrentWord is overwritten.
        /// </summary>
        private int AddWord(int line, FontInfo CurrentFontInfo, Vector2Class Size, Vector2Class LetterSize,
            ExtendableArray<int> Word, float WordLength)
        {
            // The loop runs while the word overflows, unless it is a single letter on an empty
            // line, which is placed even if wider than the rectangle. Each pass puts the longest
            // prefix that fits, never including the last letter, and carries the rest to the next
            // line.
            while (Cursor.X + WordLength > Size.X && (Cursor.X > 0 || Word.Count > 1))
            {
                //before line break, apply last word with character wrapping if neccesary
                float SubWordLength = 0;
                SubWord.Clear();
                int i = 0;
                for (; i < Word.Count - 1; i++)
                {
                    // On a non-empty line the prefix can be empty, which moves the whole word down
                    // (ordinary word wrap). On an empty line the first letter is always taken, so
                    // each pass makes progress.
                    if ((i > 0 || Cursor.X > 0) && Cursor.X + SubWordLength + GetLetterSpacing(CurrentFontInfo, LetterSize, Word[i]) >= Size.X) { break; }
                    SubWordLength += GetLetterSpacing(CurrentFontInfo, LetterSize, Word[i]);
                    SubWord.Add(Word[i]);
                }
                // The prefix fits by construction, so this nested call skips the loop and only
                // appends it and advances Cursor.X.
                AddWord(line, CurrentFontInfo, Size, LetterSize, SubWord, SubWordLength);
                WordLength -= SubWordLength;


                //add remainder of the word to the next line
                TempWord.Clear();
                int k;
                for (k = i; k < Word.Count; k++)
                {
                    TempWord.Add(Word[k]);
                }
                Word.Clear(); Word.AddRange(TempWord);

                line = Newline(line, Size, LetterSize);
            }
            if (Word.Count > 0)
            {
                Cursor.X += WordLength;
                LineText[line].AddRange(Word);
            }

            // This recenters the block vertically after each word. With Size.Y 100 and two lines
            // of height 20, Cursor.Y is 20, the text is 40 tall and the offset is -30. Text taller
            // than the box gets 0.
            if (Cursor.Y < Size.Y)
            {
                LineYOffset = -(Size.Y - (Cursor.Y + LetterSize.Y)) / 2;
            }
            else
            {
                LineYOffset = 0;
            }
            return line;
        }

        private void AddLine()
        {
            // Reuses a cleared inner array when the base array has one past Count, and allocates
            // only when the base array is full.
            if (this.LineText.BaseArray.Length == this.LineText.Count)
            {
                this.LineText.Add(new ExtendableArray<int>(50));
            }
            else
            {
                this.LineText.SetLength(this.LineText.Count + 1);
                this.LineText[this.LineText.Count - 1].Clear();
            }
        }

        private int Newline(int line, Vector2Class Size, Vector2Class LetterSize)
        {
            // Stores the closing line's centering offset as half its unused width (25 for Size.X
            // 200 and Cursor.X 150), then opens a line with a zero offset slot.
            LineXOffsets[line] = (Size.X - Cursor.X) / 2;
            AddLine();
            LineXOffsets.Add(0);

            line += 1;
            Cursor.Y += LetterSize.Y;
            Cursor.X = 0;
            return line;
        }

        private void SetupSpacing(FontInfo CurrentFontInfo, string Text, Vector2Class Size, Vector2Class LetterSize)
        {
            LineXOffsets.Clear();
            LineText.Clear();

            LineYOffset = 0;

            int CurrentLine = 0;
            AddLine();
            LineXOffsets.Add(0);
            Cursor.SetValue(0, 0);


            CurrentWord.Clear();
            float WordLength = 0;

            foreach (char ch in Text)
            {
                int Letter = GetLetter(CurrentFontInfo, ch);
                float LetterLength = GetLetterSpacing(CurrentFontInfo, LetterSize, Letter);

                // A space flushes the pending word, which may wrap and change CurrentLine, then
                // appends a -1 marker on the line that word ended on.
                if (Letter == -1)
                {
                    //a space - move onto new word
                    CurrentLine = AddWord(CurrentLine, CurrentFontInfo, Size, LetterSize, CurrentWord, WordLength);
                    LineText[CurrentLine].Add(-1);
                    Cursor.X += LetterLength;

                    CurrentWord.Clear();
                    WordLength = 0;
                }
                else if (Letter == -2)
                {
                    //a newline character
                    CurrentLine = AddWord(CurrentLine, CurrentFontInfo, Size, LetterSize, CurrentWord, WordLength);
                    CurrentLine = Newline(CurrentLine, Size, LetterSize);

                    CurrentWord.Clear();
                    WordLength = 0;
                }
                else
                {
                    //extend the current word
                    CurrentWord.Add(Letter);
                    WordLength += LetterLength;
                }
                //if current word extends beyond the width limit, break it
                if (LineText[CurrentLine].Count > 0)
                {
                    if (Cursor.X + WordLength > Size.X)
                    {
                        if (LineText[CurrentLine][LineText[CurrentLine].Count - 1] < 0)
                        {
                            LineText[CurrentLine].RemoveAt(LineText[CurrentLine].Count - 1);
                        }
                        CurrentLine = Newline(CurrentLine, Size, LetterSize);
                    }
                }
            }
            if (CurrentWord.Count > 0)
            {
                CurrentLine = AddWord(CurrentLine, CurrentFontInfo, Size, LetterSize, CurrentWord, WordLength);
            }

            // The last line gets its centering offset here because no Newline call closes it.
            LineXOffsets[CurrentLine] = (Size.X - Cursor.X) / 2;
        }
    }
}
