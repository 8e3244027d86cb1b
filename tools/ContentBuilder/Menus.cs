using System.IO;
using System.Runtime.CompilerServices;
using Base3DWrappers;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using GameObjectCollections.Menu;
using GameObjects;

namespace ContentBuilder
{
    /// <summary>
    /// A menu collection (.mcl) as 004 GameMenu reads it, written by GameMenu.Write: no nodes, one item per name the
    /// 003 components ask for (no item textures), a blank background and cursor.
    /// </summary>
    class Menus : GameMenu
    {
        public const string BackgroundTexture = "sp_menu_background";
        public const string CursorTexture = "sp_menu_cursor";

        // GameObject's constructors need a running GameInstance; the writer needs only the fields that Write reads
        private Menus() : base((GameInstance)null)
        {
        }

        public static byte[] Menu(params string[] Items)
        {
            Menus Menu = (Menus)RuntimeHelpers.GetUninitializedObject(typeof(Menus));
            Menu.inheritedItemName = new EntityNameStruct();
            Menu.CollectionNodes = new GameObjects.Entity.GameObject[0];
            Menu.CursorSelections = new System.Collections.Generic.List<GameMenuItem>();
            for (int i = 0; i < Items.Length; i++)
            {
                GameMenuItem Item = new GameMenuItem(null);
                Item.Name = Items[i];
                Item.CursorPosition.SetValue(-0.5f, 0.5f - 0.15f * i);
                Menu.CursorSelections.Add(Item);
            }
            Menu.BackgroundShader = Shader(BackgroundTexture);
            Menu.CursorShader = Shader(CursorTexture);
            Menu.SelectionShader = Shader(null);
            Menu.CursorSize = new Vector2Class(0.1f, 0.1f);

            MemoryStream Stream = new MemoryStream();
            Menu.Write(new BinaryWriter(Stream));
            return Stream.ToArray();
        }

        static ShaderInfo Shader(string Texture)
        {
            ShaderInfo Shader = new ShaderInfo();
            Shader.Effect = StandardShaders.Standard;
            Shader.MeshPrimitive = MadPrimitives.Quad;
            Shader.LightingOn = false;
            Shader.TextureName = Texture;
            return Shader;
        }
    }
}
