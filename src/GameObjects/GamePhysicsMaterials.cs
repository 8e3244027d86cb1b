/*
 * Supplies named physics materials from a static dictionary that is built on the first read of
 * Materials.
 */
using System.Collections.Generic;
using MadPhysicsDefinitions.Materials;

namespace GameObjects
{
    public static class GamePhysicsMaterials
    {
        private static Dictionary<string, PhysicsMaterialPropertiesClass>
            materials;
        public static Dictionary<string, PhysicsMaterialPropertiesClass> 
            Materials
        {
            get
            {
                // The first read builds the dictionary, and later reads return the same instance,
                // so changes callers make to it are seen everywhere.
                if (materials == null) Initialize();
                return materials;
            }
        }

        /// <summary>
        /// Entries are set through the indexer, so a repeated key would overwrite the earlier entry
        /// rather than throw; keys use the default case-sensitive string comparison.
        /// </summary>
        private static void Initialize()
        {
            materials = new Dictionary<string, PhysicsMaterialPropertiesClass>();

            materials["Elastic"] = new PhysicsMaterialPropertiesClass(
                staticFriction: 0.3f, danamicFriction: 0.3f, bounce: 0.6f, 
                combineFriction: 0.3f);

            materials["Concrete"] = new PhysicsMaterialPropertiesClass(
                staticFriction: 0.3f, danamicFriction: 0.3f, bounce: 0.0f,
                combineFriction: 0.0f);

            materials["Sticky"] = new PhysicsMaterialPropertiesClass(
                staticFriction: 0.6f, danamicFriction: 0.6f, bounce: 0.3f,
                combineFriction: 0.6f);

            materials["TestChar1"] = new PhysicsMaterialPropertiesClass(
                staticFriction: 0.9f, danamicFriction: 0.9f, bounce: 0.3f,
                combineFriction: 0.5f);

            materials["TestGround1"] = new PhysicsMaterialPropertiesClass(
                staticFriction: 0.5f, danamicFriction: 0.6f, bounce: 0.0f,
                combineFriction: 0.3f);

            // Zero friction and zero bounce in every field.
            materials["Empty"] = new PhysicsMaterialPropertiesClass(
                staticFriction: 0.0f, danamicFriction: 0.0f, bounce: 0.0f,
                combineFriction: 0.0f);


        }
    }
}
