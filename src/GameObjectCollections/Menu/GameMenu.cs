/*
 * Keeps a list of selectable menu items read from a binary stream, tracks which item the cursor is
 * on, and draws a full-screen background, a cursor quad and every item. The cursor index lives in
 * Current, whose setter moves items between the Standard state and the locked or unlocked
 * highlighted states. MoveCursor and SubMoveCursor step the cursor with wrap-around and skip
 * disabled items. SetEnabled, SetLocked and SetCursor change items by index or by name.
 * SelectedItemName reports an item only when it is neither locked nor disabled. The reading
 * constructor and Write must handle fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using EvteLor.Definitions.MadShaders;

using Base3DWrappers;
using GameObjects;

using Utilities;
using EvteLor.Definitions;

namespace GameObjectCollections.Menu
{
    public class GameMenu : BaseCollection
    {
        /// <summary>
        /// Items in navigation and draw order. Every index used by Current, SetCursor, SetEnabled
        /// and SetLocked is a position in this list.
        /// </summary>
        protected List<GameMenuItem> CursorSelections = new List<GameMenuItem>();
        
        /// <summary>
        /// Holds -1 for no selection, or an index into CursorSelections. A value at or past Count
        /// makes the list indexer throw. The setter first drops the old item back to Standard,
        /// unless it is disabled or out of range. It then highlights the new item as locked or
        /// unlocked. A disabled target becomes Current but keeps whatever state it had. The backing
        /// field starts at 0, not -1.
        /// </summary>
        protected int Current
        {
            get { return _Current ; }
            set
            {
                if (_Current >= 0 && _Current < CursorSelections.Count && !CursorSelections[_Current].Disabled)
                {
                    CursorSelections[_Current].State = GameMenuItem.States.Standard;
                }

                _Current = value;

                if (_Current >= 0 && !CursorSelections[_Current].Disabled)
                {
                    if (CursorSelections[_Current].Locked)
                    {
                        CursorSelections[_Current].State = GameMenuItem.States.Highlighted_Locked;
                        
                    }
                    else
                    {
                        CursorSelections[_Current].State = GameMenuItem.States.Highlighted_Unlocked;

                    }
                }
            }
        }
        /// <summary>
        /// Returns null when nothing is selected or the item is locked or disabled. Callers can
        /// treat null as "no valid choice" without checking item flags themselves.
        /// </summary>
        public string SelectedItemName
        {
            get
            {
                if (Current < 0 || CursorSelections[Current].Locked || CursorSelections[Current].Disabled)
                { return null; }
                return CursorSelections[Current].Name;
            }
        }

        protected ShaderInfo BackgroundShader;
        protected ShaderInfo CursorShader;
        protected ShaderInfo SelectionShader;
        protected Vector2Class CursorSize;
        
        public SoundWrapper ItemChangeSound;
        public GameMenu(GameInstance GameInstance) : base(GameInstance) { }

        /// <summary>
        /// Copies references. The new menu shares the same item list object as BaseMenu, so item
        /// state and enable or lock changes made through either menu are seen by both.
        /// </summary>
        public GameMenu(GameMenu BaseMenu)
            : base(BaseMenu)
        {
            this.CursorSelections = BaseMenu.CursorSelections;
            this.BackgroundShader = BaseMenu.BackgroundShader;
            this.CursorShader = BaseMenu.CursorShader;
            this.SelectionShader = BaseMenu.SelectionShader;
            this.CursorSize = BaseMenu.CursorSize;
            this.ItemChangeSound = BaseMenu.ItemChangeSound;
        }
        /// <summary>
        /// The read order must match Write: base data, item count, that many items, the background,
        /// cursor and selection shaders, cursor size, then a presence flag with an optional sound.
        /// </summary>
        public GameMenu(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            CursorSelections = new List<GameMenuItem>();
            RenderTempM = MatrixClass.Create();
            int count = breader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                CursorSelections.Add(new GameMenuItem(GameInstance,breader));
            }
            BackgroundShader = new ShaderInfo(breader);
            CursorShader = new ShaderInfo(breader);
            SelectionShader = new ShaderInfo(breader);

            CursorSize = SerialUtilities.ReadVector2(breader);

            // TextureName is cleared while Initialize runs. The texture is then loaded separately
            // through LoadStandardTexture, and the name that comes back through the ref argument
            // is stored.
            string BackgroundTexture = BackgroundShader.TextureName;
            BackgroundShader.TextureName = null;
            BackgroundShader.Initialize(GameInstance.RenderController);
            BackgroundShader.TextureID = GameInstance.RenderController.LoadStandardTexture(ref BackgroundTexture, 1);
            BackgroundShader.TextureName = BackgroundTexture;
            

            string CursorTexture = CursorShader.TextureName;
            CursorShader.TextureName = null;
            CursorShader.Initialize(GameInstance.RenderController);
            CursorShader.TextureID = GameInstance.RenderController.LoadStandardTexture(ref CursorTexture, 1);
            CursorShader.TextureName = CursorTexture;

            // A false flag leaves ItemChangeSound null. MoveCursor and Dispose check for that.
            if (breader.ReadBoolean())
            {
                ItemChangeSound = new SoundWrapper(breader,GameInstance);
            }
            SelectionShader.Initialize(GameInstance.RenderController);



        }
        public override CollectionTypes CollectionType { get { return CollectionTypes.Menu; } }
        /// <summary>
        /// Writes a false flag when there is no sound, so the reading constructor knows not to read
        /// one.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(CursorSelections.Count);
            for (int i = 0; i < CursorSelections.Count; i++)
            {
                CursorSelections[i].Write(bwriter);
            }
            BackgroundShader.Write(bwriter);
            CursorShader.Write(bwriter);
            SelectionShader.Write(bwriter);
            SerialUtilities.Write(bwriter, CursorSize);
            if (ItemChangeSound == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                ItemChangeSound.Write(bwriter);
            }
            
        }
        /// <summary>
        /// Ignores the camera entirely. The menu counts as visible whenever it is both Visible and
        /// Enabled.
        /// </summary>
        public override bool IsVisibleByCamera
        {
            get
            {
                return this.Visible && Enabled;
            }
        }

        public override void VisibleCheck()
        {
            VisibleCheckResult = IsVisibleByCamera;
        }
        public override void DrawAll(bool DrawWireFrame)
        {
            base.DrawAll(DrawWireFrame);
            this.Draw();
        }
        /// <summary>
        /// Base drawing runs at every level, but the menu itself draws only at the Menu draw order.
        /// </summary>
        public override void Draw(EvteLor.Definitions.MadShaders.DrawOrder Level)
        {
            base.Draw(Level);


            if (Level != EvteLor.Definitions.MadShaders.DrawOrder.Menu)
            {
                return;
            }
         
            Draw();
        }

        /// <summary>
        /// A scratch matrix reused by each Draw call. It avoids allocating a new matrix every
        /// frame.
        /// </summary>
        private MatrixClass RenderTempM = MatrixClass.Create();
        public void Draw()
        {
            BackgroundShader.AlphaTest = 0;
            // Scales the background quad by 2 in X and Y so it covers the screen. The background
            // is drawn first so the cursor and items appear over it.
            RenderTempM.SetAs_Scaling(2f, 2f, 1.0f);
            GameInstance.RenderController.Render(BackgroundShader, RenderTempM);

            if (Current >= 0)
            {

                // The cursor matrix is scaling by CursorSize followed by translation to the
                // current item's CursorPosition. For example, size (0.5, 0.1) at position (0, 0.3)
                // gives a quad of that size centred on that point.
                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(CursorSize.X, CursorSize.Y, 1.0f);
                GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(CursorSelections[Current].CursorPosition.X, CursorSelections[Current].CursorPosition.Y, 0.0f);
                RenderTempM.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
                GameInstance.RenderController.Render(CursorShader, RenderTempM);
            }
            for (int i = 0; i < CursorSelections.Count; i++)
            {
                CursorSelections[i].Render(SelectionShader);

            }
        }
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            for (int i = 0; i < CursorSelections.Count; i++)
            {
                CursorSelections[i].Animate(SecondsElapsed);
            }
        }

        /// <summary>
        /// Plays the change sound, then scans for the next enabled item. With no current item, the
        /// scan's stopping point is the last item when moving down and the first when moving up.
        /// The first step then lands on index 0 or Count-1, so the scan covers the whole list
        /// exactly once.
        /// </summary>
        public void MoveCursor(bool Down)
        {
            if (ItemChangeSound != null)
            {
                ItemChangeSound.Reset();
                ItemChangeSound.Play(false);
            }
            Next = Current;
            SubMoveCursor(Down, Current < 0 ? (Down ? CursorSelections.Count - 1 : 0) : Current);
            
        }
        private int _Current;
        /// <summary>
        /// Scan position shared by the recursive SubMoveCursor calls. MoveCursor seeds it with
        /// Current.
        /// </summary>
        private int Next;
        private void SubMoveCursor(bool Down, int Start)
        {
           
            if (Down)
            {
                
                // Wraps forward. With 4 items, 3 becomes 0, and -1 (no current item) becomes 0.
                // With no items at all, the modulo divides by zero and throws.
                Next = (Next + 1) % CursorSelections.Count;
            }
            else
            {
                Next--;
                if (Next < 0)
                {
                    Next = CursorSelections.Count - 1;
                }
            }

            // Disabled items are skipped by recursing until an enabled item is found or the scan
            // returns to Start. Example: 4 items, Current 1, item 2 disabled, moving down gives
            // Next 2 (skipped), then 3, so Current becomes 3. If the scan reaches Start and it is
            // disabled, the cursor is cleared to -1.
            if (CursorSelections[Next].Disabled)
            {
                if (Next == Start)
                {
                    Current = -1;
                }
                else
                {
                    SubMoveCursor(Down, Start);

                }
            }
            else
            {
                Current = Next;
            }

        }
        public void SetEnabled(string Name, bool Enabled)
        {
            SetEnabled(GetIndex(Name), Enabled);
        }
        /// <summary>
        /// Returns the first item with a matching name. An unknown name throws, so every name-based
        /// setter fails loudly instead of changing nothing.
        /// </summary>
        private int GetIndex(string Name)
        {
            for (int i = 0; i < CursorSelections.Count; i++)
            {
                if (CursorSelections[i].Name == Name)
                {
                    return i;
                }
            }
            throw new Exception("Menu : Bad Item Enable : " + Name);
        }
        /// <summary>
        /// Disabled is set before the cursor moves, so the scan triggered by disabling the current
        /// item steps past it to the next enabled item downward.
        /// </summary>
        public void SetEnabled(int Index, bool Enabled)
        {
            CursorSelections[Index].Disabled = !Enabled;
            if (!Enabled && Current == Index)
            {
                MoveCursor(true);
            }
        }
        public void SetLocked(int Index, bool Locked)
        {
            CursorSelections[Index].Locked = Locked;

        }
        public void SetLocked(string Name, bool Locked)
        {
            SetLocked(GetIndex(Name), Locked);

        }
        public override void Dispose()
        {
            BackgroundShader.Dispose(GameInstance.RenderController);
            CursorShader.Dispose(GameInstance.RenderController);
            SelectionShader.Dispose(GameInstance.RenderController);
            for (int i = 0; i < CursorSelections.Count; i++)
            {
                CursorSelections[i].Dispose();
            }
            if (ItemChangeSound != null)
            {
                ItemChangeSound.Dispose();
            }
        }

        public void SetCursor(string Name)
        {
            SetCursor(GetIndex(Name));
        }
        /// <summary>
        /// Goes straight through the Current setter without skipping disabled items. An index of -1
        /// clears the selection.
        /// </summary>
        public void SetCursor(int Index)
        {
            Current = Index;
        }
    }

}
