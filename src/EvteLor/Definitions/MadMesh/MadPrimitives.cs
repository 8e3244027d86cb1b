namespace EvteLor.Definitions.MadMesh
{
    /// <summary>
    /// Alias members share the value of their target, so Quad == Sprite == Plane, and a switch
    /// cannot tell them apart. Enum.ToString on a shared value may give any of its names.
    /// </summary>
    public enum MadPrimitives
    {
        /// <summary>
        /// This is one of the primitives given in the library.  The sphere mesh consists of a center point, and a number of points
        /// all equal distance from that point.  If the radius is 1.0, the mesh fits inside a 2.0x2.0x2.0 cube.
        /// </summary>
        /// <remarks>Mesh contains texture coordinates and normals.</remarks>
        Sphere,
        /// <summary>
        /// This is one of the primitives given in the library.  The box mesh consists of eight points in a square grid configuration.  
        /// The width of the mesh is always 2.0.
        /// </summary>
        /// <remarks>Mesh contains texture coordinates and normals.</remarks>
        Box,
        /// <summary>
        /// This is one of the primitives given in the library.  The cylinder mesh consists of a number of concentric circles,
        /// one on each end of the cylinder, and a number of points connecting the points of each circle.  If the radius is 1.0
        /// and the height is 2.0, than the mesh fits inside a 2.0x2.0x2.0 cube.
        /// </summary>
        /// <remarks>Mesh contains texture coordinates and normals.</remarks>
        Cylinder,
        /// <summary>
        /// This is one of the primitives given in the library.  This is much like a cylinder, except that it has a radius of 0.0
        /// at one end of the cylinder.  No facilities are available to make a radius of 0.0 for cylinder, as facilities are available
        /// to make the other radius something besides 0.0 for a cone
        /// </summary>
        /// <remarks>Mesh contains texture coordinates and normals.</remarks>
        Cone,
        /// <summary>
        /// This is one of the primitives given in the library.  This is simply a square made up of two triangles.
        /// The mesh is centered around the origin, but buzzes on the edges of the square.  Use the Z-Buffering
        /// settings in the ShaderInfo class to set how tests/writes to the z-buffer are done.  Moreover, as this
        /// is a mesh that is only composed of positions, you will first need to add a texture to the renderer to
        /// have anything show up in the mesh.  Also, you will probably want to turn off the default lighting on
        /// that renderer since the mesh has no normal information.  Once the effect has been loaded and the 
        /// shader information is set, the renderer can be used as any other renderer.
        /// </summary>
        Plane,
        /// <summary>
        /// This is one of the primitives given in the library.  This is the instanced version of the plane (above).  See the 
        /// plane mesh for instructions on how to draw this mesh.
        /// </summary>
        InstancedPlane,
        /// <summary>
        /// Values come from position: Sphere 0 through Dorn 10. Inserting a member before Dorn
        /// shifts every later value that has been stored as a number.
        /// </summary>
        Grid,
        /// <summary>
        /// This is one of the primitives given in the library.  This is simply a triangle made up of one triangle.
        /// The mesh is centered around the origin, and buzzes the center of the triangle.  Use the Z-Buffering
        /// settings in the ShaderInfo class to set how tests/writes to the z-buffer are done.  Moreover, as this
        /// is a mesh that is only composed of positions, you will first need to add a texture to the renderer to
        /// have anything show up in the mesh.  Also, you will probably want to turn off the default lighting on
        /// that renderer since the mesh has no normal information.  Once the effect has been loaded and the 
        /// shader information is set, the renderer can be used as any other renderer.
        /// </summary>
        ScreenTriangle,
        /// <summary>
        /// This is one of the primitives given in the library.  This is simply a square made up of two triangles.
        /// This is specifically set up to render post-processing effects to the screen. 
        /// The mesh is centered around the origin, and buzzes the center of the square.  Use the Z-Buffering
        /// settings in the ShaderInfo class to set how tests/writes to the z-buffer are done.  Moreover, as this
        /// is a mesh that is only composed of positions, you will first need to add a texture to the renderer to
        /// have anything show up in the mesh.  Also, you will probably want to turn off the default lighting on
        /// that renderer since the mesh has no normal information.  Once the effect has been loaded and the 
        /// shader information is set, the renderer can be used as any other renderer.
        /// </summary>
        ScreenPlane,
        /// <summary>
        /// none is 9, not 0, so default(MadPrimitives) is Sphere.
        /// </summary>
        none,
        Dorn,
        /// <summary>
        /// Aliases go last. A member added after them with no value would get Plane + 1 = 5, which
        /// is the same as InstancedPlane.
        /// </summary>
        Cube = Box,
        CONE = Cone,
        CYLINDER = Cylinder,
        Quad = Plane,
        Sprite = Plane,
        NormPlane = Plane,
        Plane_Top1 = Plane,
        TriangleStrip = Plane,
        TRIANGLE_STRIP = Plane,
        ShaderTextureDrawPrimitive = Plane,
    }
}
