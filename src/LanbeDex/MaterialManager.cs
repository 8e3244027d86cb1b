/*
 * Keeps named physics materials and, for every pair of them, a precomputed SurfaceParameters
 * combining their friction and elasticity. Adding a material builds entries against every
 * registered material, itself included, and stores each pair in both name orders across three
 * parallel lists. GetSurface then matches the two names in either order by a linear scan, throwing
 * when no pair is found.
 */
using System;
using System.Collections.Generic;
using MadPhysicsDefinitions.Materials;

namespace LanbeDex
{
    public class MaterialManager
    {
        private Dictionary<string, PhysicsMaterialPropertiesClass> materials = new Dictionary<string, PhysicsMaterialPropertiesClass>();

        /// <summary>
        /// The three lists are parallel: index i holds a material name, its partner and their
        /// surface, so they must always be appended together.
        /// </summary>
        private List<string> MaterialNameList = new List<string>();
        private List<string> MaterialNamePairList = new List<string>();
        private List<SurfaceParameters> SurfaceParametersrList = new List<SurfaceParameters>();


        /// <summary>
        /// A default material is registered first, so every material added later gets a surface
        /// entry paired with it.
        /// </summary>
        public MaterialManager()
        {
            // add a default material
            AddMaterial("", PhysicsMaterialPropertiesClass.DefaultMaterial);
        }

        public void AddMaterial(String MatName, PhysicsMaterialPropertiesClass prop1)
        {
            //throw exceptions if there is an clash. 
            if (materials.ContainsKey(MatName))
                throw new Exception("Duplicate material added");

            // The new material is stored before the loop, so the loop also pairs it with itself.
            materials[MatName] = prop1;

            // for each existing material, create a final surface property for each pair
            PhysicsMaterialPropertiesClass prop2;
            foreach (string name in materials.Keys)
            {
                prop2 = materials[name];

                SurfaceParameters surface = new SurfaceParameters();
                surface.mode = SurfaceProperties.dContactApprox1 |
                               SurfaceProperties.dContactBounce;
                // combine the contact parameters of both materials
                surface.mu = prop1.StaticFriction + prop2.StaticFriction;
                surface.bounce = prop1.Elasticity + prop2.Elasticity;
                surface.bounce_vel = 0.1f;

                AddMaterial(MatName, name, surface);
            }
        }

        /// <summary>
        /// Each pair is appended twice with the names swapped. For a self-pair both entries are
        /// identical, and GetSurface returns the first.
        /// </summary>
        private void AddMaterial(string name1, string name2, SurfaceParameters surface)
        {
            MaterialNameList.Add(name1);
            MaterialNamePairList.Add(name2);
            SurfaceParametersrList.Add(surface);

            MaterialNameList.Add(name2);
            MaterialNamePairList.Add(name1);
            SurfaceParametersrList.Add(surface);
        }

        /// <summary>
        /// Ordinal, character-by-character comparison of names[i] with str2.
        /// </summary>
        private bool StringsEqual(List<string> names, int i, ref String str2)
        {
            if (names[i].Length != str2.Length)
                return false;

            for (int c = 0; c < names[i].Length; c++)
            {
                if (names[i][c] != str2[c])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Scans every entry, so lookup cost grows with the pair count: the k-th material added,
        /// counting the default as first, appends 2k entries.
        /// </summary>
        public SurfaceParameters GetSurface(ref string mat1, ref string mat2)
        {
            for (int i = 0; i < MaterialNameList.Count; i++)
            {
                if (StringsEqual(MaterialNameList, i, ref mat1) && StringsEqual(MaterialNamePairList, i, ref mat2))
                    return SurfaceParametersrList[i];
            }

            throw new Exception ("phys material logic exc ouhd9809");
        }

    }
}
