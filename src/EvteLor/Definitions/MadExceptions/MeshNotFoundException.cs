/*
 * Exception whose public MeshName field the parameterless constructor leaves null.
 */
using Utilities;
using System;

namespace EvteLor.Definitions.MadExceptions
{
    public class MeshNotFoundException : Exception
    {
        public string MeshName;

        public MeshNotFoundException()
        {
        }

    }
}
