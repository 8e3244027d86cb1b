using System;

namespace EvteLor.Definitions.MadShaders
{
    /// <summary>
    /// These are the basic shaders that are needed to do standard rendering.  The value in parenteses as "StandardShaders.Value = int"
    /// indicates that the shader is one that was not added when the project was created, as shown by them starting off at 48.
    /// </summary>
    public enum StandardShaders
    {
        /// <summary>
        /// This shader is depricated.  It renders a mesh in 3D, completely ignoring textures.  
        /// </summary>
        deprStandard3DColored = 0,
        /// <summary>
        /// This shader is depricated.  It renders a mesh in 3D, completely using textures.  It uses a basic variable pixel lighting
        /// algorithm.
        /// </summary>
        deprStandard3DTextured = 1,
        /// <summary>
        /// This shader is depricated.  It renders a mesh in 3D, completely ignoring textures, and uses the texture channels
        /// available to add specular exponential bands.  It uses a basic variable pixel lighting algorithm.
        /// </summary>
        deprSpecular3DColored = 2,
        /// <summary>
        /// This shader is depricated.  It renders a mesh in 3D, completely using textures, and uses the texture channels
        /// available to add specular exponential bands.  It uses a basic variable pixel lighting algorithm.
        /// </summary>
        deprSpecular3DTextured = 3,
        /// <summary>
        /// This shader is depricated.  It renders a mesh in 2D, and does not use textures.
        /// </summary>
        deprStandard2DColored = 4,
        /// <summary>
        /// This shader is depricated.  It renders a mesh in 2D, and uses textures.
        /// </summary>
        deprStandard2DTextured = 5,
        /// <summary>
        /// This effect is deprecated.  It renders a mesh in 3D, using textures and environment maps.  It uses the basic variable pixel lighting
        /// algorithm.
        /// </summary>
        deprEnvironmentMappedTextured3D = 6,
        /// <summary>
        /// This effect is deprecated.  It renders a mesh in 3D, using environment maps.  It does not use textures as the image, and uses basic
        /// variable pixel lighting.
        /// </summary>
        deprEnvironmentMappedColored3D = 7,
        /// <summary>
        /// This effect is deprecated.  It renders a mesh in 3D, using a bump map in conjunction with a colored mesh.  It uses basic variable
        /// pixel lighting.
        /// </summary>
        deprBumpMappedColored3D = 8,
        /// <summary>
        /// This effect is deprecated.  It renders a mesh in 3D, using a bump map and a texture.  It uses basic variable pixel lighting.
        /// </summary>
        deprBumpMappedTextured3D = 9,
        /// <summary>
        /// This effect is deprecated.  It renders a boned mesh (skeleton) in 3D.  The mesh is then colored using a color you pass in.
        /// It uses basic variable pixel lighting.  
        /// </summary>
        /// <remarks>
        /// An example of a boned mesh may be the Ninja Uweda model or the Black Buck model.  See the BonedColored3D example.
        /// </remarks>
        deprBonedColored3D = 10,
        /// <summary>
        /// This effect is deprecated.  It renders a boned mesh (skeleton) in 3D.  The mesh is then wrapped in an environment map.  The mesh has 
        /// no texture applied to it.  It uses basic variable pixel lighting.  
        /// </summary>
        /// <remarks>
        /// An example of a boned mesh may be the Ninja Uweda model or the Black Buck model.  See the Palm Tree in the Environment samples.
        /// </remarks>
        deprBonedEnvMapped3D = 11,
        /// <summary>
        /// This effect is deprecated.  It renders a boned mesh (skeleton) in 3D.  The mesh then has a texture from a texture file applied to it.
        /// It uses basic variable pixel lighting.
        /// </summary>
        /// <remarks>
        /// An example of a boned mesh may be the Ninja Uweda model or the Black Buck model.  See the Palm Tree in the Environment samples.
        /// </remarks>
        deprBonedTextured3D = 12,
        /// <summary>
        /// This effect is deprecated.  It renders a boned mesh (skeleton) in 3D, as well as has specular exponential bands.  It uses basic
        /// variable pixel lighting
        /// </summary>
        deprBonedSpecularTextured3D = 13,
        /// <summary>
        /// This shader is depricated.  It renders a 3D meshfrom a diffuse texture and an extra texture, as well as its alpha value. In other
        /// words, a vertex color is available (see the Colored3D demo), and a merge value that specifies which texture has more influence (see
        /// the Merged3D demo).
        /// </summary>
        /// <remarks>
        /// All three demos are available to run and view.
        /// </remarks>
        Merged3DTextured = 14,
        /// <summary>
        /// This shader is depricated.  It renders a boned mesh (skeleton) in 3D, as well as has a bump map.  It uses basic
        /// variable pixel lighting
        /// </summary>
        deprBonedBumpMappedTextured3D = 15,
        /// <summary>
        /// This shader is depricated.  It renders a boned mesh (skeleton) in 3D, as well as has a bump map.  It does not
        /// use textures and can use any vertex color. It uses basic
        /// variable pixel lighting
        /// </summary>
        deprBonedBumpMappedColored3D = 16,
        /// <summary>
        /// This shader is depricated.  It renders a mesh in 3D, using single layered fur texture.  It currently only works with meshes
        /// with radius's of 1.0
        /// </summary>
        deprFur3DColored = 17,
        /// <summary>
        /// This shader is depricated.  It renders a mesh in 3D, using a multiple layered fur texture.  The number of layers is only
        /// limited to how much you are willing to create.  Interpolation is automatic and cycles up and down once the
        /// last picture is shown (bounces back and forth).  The mesh used should have a radius of 1.0
        /// </summary>
        deprFur3DTextured = 18,
        /// <summary>
        /// This shader is depricated.  It renders a boned mesh in 3D, using single layered fur texture.  It currently only works with meshes
        /// with radius's of 1.0
        /// </summary>
        deprBonedFur3DColored = 19,
        /// <summary>
        /// This shader is depricated.  It renders a mesh in 3D, using a multiple layered fur texture.  The number of layers is only
        /// limited to how much you are willing to create.  Interpolation is automatic and cycles up and down once the
        /// last picture is shown (bounces back and forth).  The mesh used should have a radius of 1.0
        /// </summary>
        deprBonedFur3DTextured = 20,
        /// <summary>
        /// This shader is used by the render controller automatically, and wraps the projected object in 3D with the shadow effect.  See
        /// the HarvestShadowShooter example.
        /// </summary>
        ShadowMapper = 21,
        /// <summary>
        /// This shader is depricated, and uses a single letter image and a color to put a 2D letter to a flat screen.  Does not support 3D
        /// mesh's, but does support rotation.
        /// </summary>
        BasicLetter2D = 22,
        /// <summary>
        /// This shader is depricated.  This only works with normal textures.  Originally, the shader would take a mesh, and make it 'infinitely'
        /// bigger, then draw it behind whatever else was drawn.  This worked well, but very slowly, 5 - 15 fps depending on your hardware.
        /// Instead, this is now used as a secondary shader in the render controller (see RenderSkyBox()) to render the skybox faster. The
        /// standard way to use this is with a mesh of a colored cube with radius 1.0, but is now done for you in the DrawSkyBox().
        /// </summary>
        deprSkyBox = 23,
        /// <summary>
        /// This is a shader that renders a fur mesh before a final render.  Darkens the fur core or the area around where fur should not be.
        /// Works very much the same as the Fur3DColored, but attaches a mask to make the fur look better.  Currently does not interpolate, it
        /// subtracts from the final render, so it cannot subtract a color lower than black.  Plans for changing this have not been addressed
        /// yet.  The mesh used should have a radius of 0.95.  This is technically 2 shaders, performing a double
        /// render cycle, but works with your initial calls without any registration.
        /// </summary>
        deprMojiFur3DTextured = 24,
        /// <summary>
        /// This shader is depricated and does not work.  A reflective shader which does a double render.  Works much like the Harvest Water Shader,
        /// but does not pass over the underlying water.  The camera must be placed 'reflected' to perform the results you want.  If not placed
        /// in a reflected position, horrible things can happen.  This does require a shader registration, and requires you have created an effect
        /// named "MonoReflection" on that shaders custom list.
        /// </summary>
        deprReflection = 25,
        /// <summary>
        /// This shader is only used when the render controller has the "Glows" property enabled.
        /// </summary>
        deprGlow = 26,
        /// <summary>
        /// This shader takes a 2D or 3D object and draws it by interporlating over the number of textures over a given time.  Think of a strobe light,
        /// or a movie in second - second intervals.
        /// </summary>
        AnimatedTextured = 27,
        /// <summary>
        /// Same as the animatedTextured, but uses bone to skin the mesh.
        /// </summary>
        deprAnimatedTexturedBoned = 28,
        /// <summary>
        /// This effect acts as the other effects do, but handles the pointers to the other loaded effects.  Usually you want to create a mesh of shaders with the same
        /// effect pointers.  Think of the entire HarvestEngine as an projects VS pointers as the RenderController.  In the RenderController, you only load the effects
        /// that are needed once, regardless of shaders as each shader just carries a pointer to the effect.  SharedEffect is the same, but rather than shaders carrying a
        /// pointer to an effect, it holds the loaded effect and returns a pointer when asked.  The controller does not need this, because the controller loads all
        /// of the *available* needed effects during initialization.  As such, SharedEffect is only used when using custom scripting.
        /// </summary>
        SharedEffect = 29,
        /// <summary>
        /// Values 30 to 35 are set explicitly, like every member up to 57, so deleting or
        /// reordering them would not renumber any other member. An int of 30 to 35 cast to this
        /// enum still compiles and runs without one of them, but it would no longer have a name:
        /// Enum.IsDefined returns false and ToString prints the bare number.
        /// </summary>
        deprCartoonBumpMappedColored3D = 30,
        deprCartoonBumpMappedTextured3D = 31,
        deprCartoonBonedBumpMappedTextured3D = 32,
        deprCartoonBonedBumpMappedColored3D = 33,
        /// <summary>
        /// The two particle members keep their own numbers, 34 and 35, apart from ParticleShader at
        /// 52. Code comparing against one of them does not match the other.
        /// </summary>
        deprParticleShaderTextured = 34,
        deprParticleShaderColored = 35,
        /// <summary>
        /// This overrides the initial SetParameter call so the shader does not depend on specific values being set in the registration of the file.  
        /// Registered with setParameters, this is a 2D only shader to show animation textures, so each of these uses CurrentTime and does not
        /// use perspective.
        /// </summary>
        AnimatedTextured2D = 36,
        /// <summary>
        /// This is a 'filter' shader that is loaded by default in the MotionBlur and DepthBlur, but are not drawn until the filter is is turned
        /// on.  As the color values are absorbed by the colors around them it becomes darker until it becomes transparent.  That sets the intensity of the effect from that item.  Further it goes, 
        /// the more it is blurrred.  Scenes in the distance are usually blurred in the distance.  To tell it what 'mask' to use for the filter
        /// so you can have better control, you can send a texture to effect to set this.  To send this texture, see DepthBlur.DepthMaskTexture.
        /// </summary>
        deprDepthBlur = 37,
        /// <summary>
        /// This is a depricated shader.  This is a shader that blurrs the item using the DepthBlur filter.  More than likely its best to use the
        /// DepthBlur engine for this.
        /// </summary>
        deprDepthRender = 38,
        /// <summary>
        /// This is a depricated shader.  This is a shader that blurrs the instanced item using the DepthBlur filter.  More than likely its best to use the
        /// DepthBlur engine for this.
        /// </summary>
        deprDepthRenderInstanced = 39,
        /// <summary>
        /// This is a depricated shader.  This shader takes fewer pixel cycles to render a boned mesh that uses environment mapping.
        /// </summary>
        deprCartoonBonedTextured3D = 40,
        /// <summary>
        /// This is a depricated shader.  This shader is used when rendering to the final render target and has motion blue and depth
        /// blur.  See deprFinalRender_Debug
        /// </summary>
        deprFinalRender = 41,
        /// <summary>
        /// This is a depricated shader.  This shader is used when rendering to the global light render target for global lighting effects.
        /// </summary>
        deprGlobalLightingRender = 42,
        /// <summary>
        /// This is a depricated shader.  This shader is used when rendering to the light render target for sub lighting effects.
        /// </summary>
        SubLightingRender = 43,
        /// <summary>
        /// This is a depricated shader.  This shader is used when rendering to the final render target and has motion blue and depth
        /// blur applied.  It overlays the world with red to make it readily apparent if you are using too many vertices.  This can
        /// greatly affect performance on known video cards.
        /// </summary>
        deprFinalRender_Debug = 44,
        /// <summary>
        /// This is a depricated shader.  This shader renders the light render target over the final render target.
        /// </summary>
        deprBlendRender = 45,
        /// <summary>
        /// This is a depricated shader.  This shader renders the luminated areas of the image by multiplying the channels above 1.
        /// </summary>
        deprLuminanceRender = 46,
        /// <summary>
        /// This is a depricated shader.  This shader downsizes the passed texture by luminance factors 1/2, 1/4, and 1/16.  For more
        /// pronounced effects you can do more.
        /// </summary>
        deprLuminanceDownSize = 47,
        /// <summary>
        /// Used in Standard Rendering pipeline.  Renders a mesh in 3D, using standard variable pixel lighting.
        /// </summary>
        Standard3D = 48,
        /// <summary>
        /// Used in Standard Rendering pipeline.  Renders a mesh in 2D.  Not commonly used in 3D applications.
        /// </summary>
        Standard2D = 49,
        /// <summary>
        /// Used in Standard Rendering pipeline.  Renders a mesh in 3D and allows an environment map.
        /// </summary>
        EnvironmentMapped3D = 50,
        /// <summary>
        /// Used in Standard Rendering pipeline.  Renders a mesh in 3D and allows for a bump map.  
        /// </summary>
        BumpMapped3D = 51,
        /// <summary>
        /// Used in Standard Rendering pipeline.  Renders a mesh in 3D using particle shaders.
        /// </summary>
        ParticleShader = 52,
        /// <summary>
        /// Not used, part of automatic render texture loading.
        /// </summary>
        deprInitialTransferRender = 53,
        /// <summary>
        /// Used with Shadow Mapping Pipeline.  Renders a shader into a shadow map.  This shadow map can then be queried by 
        /// Standard, Cartoon, and Environment Map shaders to cast shadows.
        /// </summary>
        ShadowRender = 54,
        /// <summary>
        /// Used with Standard Pipeline.  Renders a mesh into the terrain using splatters.  This creates a splatter buffer
        /// on the terrain.  To see how its used, see Camera Demo.  
        /// </summary>
        SplatterRender = 55,
        /// <summary>
        /// Just like ShadowRender, but never finished.
        /// </summary>
        deprShadowRenderTest = 56,
        /// <summary>
        /// This is the last explicit value. Every member below it takes the previous value plus
        /// one, so its number is 57 plus its distance from here. For example,
        /// Fight3D_Deferred_Initial_Background is 58, Water is 67 and
        /// Vcolor_Alpha_PointTex0_Tfactor is 83. Inserting, deleting or reordering anything in this
        /// run silently shifts the number of every member after that point. That matters wherever
        /// these members are stored or compared as ints.
        /// </summary>
        Fight3D_Deferred_WorldUpdate = 57,
        /// <summary>
        /// Implicitly 58. It keeps that number only while it stays directly after
        /// Fight3D_Deferred_WorldUpdate and that member keeps 57.
        /// </summary>
        Fight3D_Deferred_Initial_Background,
        Fight3D_Deferred_ShadowMapping,
        /// <summary>
        /// Implicitly 60. It sits inside the Fight3D group, so moving it next to ShadowRender or
        /// deprShadowRenderTest would change its own number and the numbers of Fight3D_Lighting and
        /// everything below it.
        /// </summary>
        Deferred_ShadowMapping,
        Fight3D_Lighting,
        FightSplatter,
        /// <summary>
        /// The four Particle_ members run from 63 to 66 in this order. None of them shares a value
        /// with ParticleShader (52) or the depr particle members (34 and 35).
        /// </summary>
        Particle_Quad,
        Particle_Snow,
        Particle_Spark,
        Particle_Water,
        /// <summary>
        /// Water is 67 and Water_Multi is 68. A new water variant placed between them would push
        /// Water_Multi and every later member up by one.
        /// </summary>
        Water,
        Water_Multi,
        AnimatedTextureSingle,
        ColorOnly,
        /// <summary>
        /// Implicitly 71. Enum.Parse is case-sensitive unless told otherwise, so only this exact
        /// capitalisation parses to this member.
        /// </summary>
        DRAWPRIMITIVE,
        FlatTextureOpaque,
        Generic_1_TextureAlpha,
        Letter,
        MenuItemTextureColour,
        MotionBlur,
        PlaneReflection,
        PositionTexture,
        SkinningGameObjects,
        SpecialLightManager,
        /// <summary>
        /// Implicitly 81. It is a separate member from Standard3D (48) and Standard2D (49). Parsing
        /// the text "Standard" yields only this member, never the numbered ones above.
        /// </summary>
        Standard,
        Transparancy1AlphaNoRenderNoLightningTextureNoMesh,
        /// <summary>
        /// Implicitly 83, the highest value in the enum. New members should go after this line so
        /// that every number already in use stays the same. C# accepts the trailing comma, so
        /// appending needs no edit to this line.
        /// </summary>
        Vcolor_Alpha_PointTex0_Tfactor,
    }
}
