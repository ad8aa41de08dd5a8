using System;
using System.IO;

namespace Assimp {
    /// <summary>
    /// Specifies the flags for a node animation channel state.
    /// </summary>
    public enum AnimationBehaviour {
        /// <summary>
        /// Heeds the value of the node transformation.
        /// </summary>
        Default,

        /// <summary>
        /// Always returns the default value.
        /// </summary>
        Constant,

        /// <summary>
        /// Transforms linearly between the keyframes.
        /// </summary>
        Linear,

        /// <summary>
        /// Repeats the animation.
        /// </summary>
        Repeat
    }

    /// <summary>
    /// Defines the effect a texture has on colours.
    /// </summary>
    public enum BlendMode {
        /// <summary>
        /// The two colours are just multiplied.
        /// </summary>
        Default,

        /// <summary>
        /// The two colours are added.
        /// </summary>
        Additive,
    }

    /// <summary>
    /// Each member is its own bit, so values can be ORed together. For example, Debug |
    /// SingleThreaded is 0x14. Without the Flags attribute, ToString of a combination prints the
    /// number 20 instead of member names. The underlying type is uint, so compare raw values as
    /// uint.
    /// </summary>
    public enum CompileFlags : uint {
        Shared = 0x1,
        STLport = 0x2,
        Debug = 0x4,
        NoBoost = 0x8,
        SingleThreaded = 0x10
    }

    /// <summary>
    /// Flags for setting the parameters of the default logger.
    /// </summary>
    [Flags]
    public enum DefaultLogStream {
        /// <summary>
        /// Specifies a log file to write all 'User-visible' messages to.
        /// </summary>
        File = 0x1,

        /// <summary>
        /// Specifies that all 'User-visible' messages are written to STDOUT (stdout stream).
        /// </summary>
        StdOut = 0x2,

        /// <summary>
        /// Specifies that all 'User-visible' messages are written to STDERR (stderr stream)
        /// </summary>
        StdErr = 0x4,

        /// <summary>
        ///  Specifies that all 'User-visible' messages are written to the debugger 
        ///  (OutputDebugString on Windows or std::clog on Linux).
        /// </summary>
        Debugger = 0x8
    }

    /// <summary>
    /// Defines the components that can be excluded from an imported scene.
    /// </summary>
    [Flags]
    public enum ExcludeComponent {
        /// <summary>
        /// Don't exclude anything.
        /// </summary>
        None = 0,

        /// <summary>
        /// Exclude all normal vectors.
        /// </summary>
        Normals = 0x2,
        /// <summary>
        /// Exclude all tangents and bitangents.
        /// </summary>
        TangentBasis = 0x4,
        /// <summary>
        /// Exclude all vertex colors.
        /// </summary>
        Colors = 0x8,
        /// <summary>
        /// Exclude all texture coordinates.
        /// </summary>
        TexCoords = 0x10,

        /// <summary>
        /// Remove all bone weights from the scene.
        /// </summary>
        Boneweights = 0x20,

        /// <summary>
        /// Exclude all animations.
        /// </summary>
        Animations = 0x40,

        /// <summary>
        /// Excludes all texture definitions from the scene.
        /// </summary>
        Textures = 0x80,

        /// <summary>
        /// Excludes all lights.
        /// </summary>
        Lights = 0x100,

        /// <summary>
        /// Excludes all cameras.
        /// </summary>
        Cameras = 0x200,

        /// <summary>
        /// Excludes all meshes.
        /// </summary>
        Meshes = 0x400,

        /// <summary>
        /// Excludes all materials.
        /// </summary>
        Materials = 0x800,
    }

    /// <summary>
    /// Enumerates the file IO modes used when opening a file
    /// </summary>
    public enum FileIOMode {
        /// <summary>
        /// Specifies write mode
        /// </summary>
        Write,
        /// <summary>
        /// Specifies binary write mode
        /// </summary>
        WriteBinary,
        /// <summary>
        /// Specifies text write mode
        /// </summary>
        WriteText,
        /// <summary>
        /// Specifies read mode
        /// </summary>
        Read,
        /// <summary>
        /// Specifies binary read mode
        /// </summary>
        ReadBinary,
        /// <summary>
        /// Specifies text read mode
        /// </summary>
        ReadText
    }

    /// <summary>
    /// Enumerates the types of light sources.
    /// </summary>
    public enum LightSourceType {
        /// <summary>
        /// The light source type is not defined.
        /// </summary>
        Undefined,

        /// <summary>
        /// The light source is directional.
        /// </summary>
        Directional,
        /// <summary>
        /// The light source is a point light.
        /// </summary>
        Point,
        /// <summary>
        /// The light source is a spotlight.
        /// </summary>
        Spot
    }

    /// <summary>
    /// Represents the method to invoke when logging.
    /// </summary>
    /// <param name="msg">The message to log.</param>
    /// <param name="userData">User data set when the stream was attached.</param>
    public delegate void LoggingCallback(string msg, string userData);

    /// <summary>
    /// Enumerates the seek origin used when seeking a file.
    /// </summary>
    public enum Origin {

        /// <summary>
        /// The set origin.
        /// </summary>
        Set,

        /// <summary>
        /// The current origin.
        /// </summary>
        Current,

        /// <summary>
        /// The end origin.
        /// </summary>
        End
    }

    /// <summary>
    /// Enumerates the types of geometric primitives.
    /// </summary>
    [Flags]
    public enum PrimitiveType : uint {
        /// <summary>
        /// A point primitive.
        /// This is just a single vertex in the virtual world, 
        /// a face contains just one index for such a primitive.
        /// </summary>
        Point = 0x1,

        /// <summary>
        /// A line primitive.
        /// This is a line defined through a start and an end position. 
        /// Non-degenerate lines are represented by two indices in the face list, 
        /// degenerate lines have a single index.
        /// </summary>
        Line = 0x2,

        /// <summary>
        /// A triangle primitive.
        /// This is a triangle concluded by three points. Some vertex of the
        /// triangle may be shared, but that depends on the implementation.
        /// </summary>
        Triangle = 0x4,

        /// <summary>
        /// A higher-level polygon with more than 3 edges.
        /// A triangle is a polygon, but polygon in this context means "all
        /// polygons except triangles".
        /// </summary>
        Polygon = 0x8,
    }

    /// <summary>
    /// Enumerates data types in a material property.
    /// </summary>
    public enum PropertyType {
        /// <summary>
        /// The data is floating-point.
        /// </summary>
        Float = 0x1,

        /// <summary>
        /// The data is a string.
        /// </summary>
        String = 0x3,

        /// <summary>
        /// The data is an integer.
        /// </summary>
        Integer = 0x4,

        /// <summary>
        /// The data is a buffer.
        /// </summary>
        Buffer = 0x5
    }

    /// <summary>
    /// Enumerates return codes from IO operations.
    /// </summary>
    public enum ReturnCode {
        /// <summary>
        /// Indicates that the operation was successful.
        /// </summary>
        Success = 0x0,

        /// <summary>
        /// Indicates that the operation failed.
        /// </summary>
        Failure = -1,

        /// <summary>
        /// Indicates that the application is out of memory.
        /// </summary>
        OutOfMemory = -3,
    }

    /// <summary>
    /// Defines some mixed flags for a scene.
    /// </summary>
    [Flags]
    public enum SceneFlags : uint {
        /// <summary>
        /// Scene is not set.
        /// </summary>
        None,

        /// <summary>
        /// Specifies that the scene data structure that was imported is not complete.
        /// </summary>
        Incomplete = 0x1,

        /// <summary>
        /// Specifies that the scene has been validated and is considered to be 'full'.
        /// </summary>
        Validated = 0x2,

        /// <summary>
        /// Specifies that the validation processed the scene but it detected
        /// some minor issues that could be fixed automatically.
        /// </summary>
        ValidationWarning = 0x4,

        /// <summary>
        /// Specifies that the scene data is in a non-verbose format.
        /// </summary>
        NonVerboseFormat = 0x8,

        /// <summary>
        /// Set for terrain models.
        /// </summary>
        Terrain = 0x10
    }

    /// <summary>
    /// Specifies flags for a texture.
    /// </summary>
    [Flags]
    public enum TextureFlags {
        /// <summary>
        /// Specifies that the texel values are inverted.
        /// </summary>
        Invert = 0x1,

        /// <summary>
        /// Specifies that the alpha channel is used.
        /// </summary>
        UseAlpha = 0x2,

        /// <summary>
        /// Specifies that the alpha channel is ignored.
        /// </summary>
        IgnoreAlpha = 0x4
    }

    /// <summary>
    /// Defines how the mapping coordinates of a texture are generated.
    /// </summary>
    public enum TextureMapping {
        /// <summary>
        /// A texture coordinate u|v is translated to the point [u(t), v(t)]
        /// Where (u(t), v(t)) is a given 2D parametric function.
        /// </summary>
        FromUV = 0x0,

        /// <summary>
        /// A sphere-mapping. (A projection of an UV-Sphere on a 2D plane)
        /// </summary>
        Sphere = 0x1,

        /// <summary>
        /// A cylindrical mapping.
        /// </summary>
        Cylinder = 0x2,

        /// <summary>
        /// A cubic mapping.
        /// </summary>
        Box = 0x3,

        /// <summary>
        /// A planar mapping.
        /// </summary>
        Plane = 0x4,

        /// <summary>
        /// Another mapping model for the texture.
        /// </summary>
        Unknown = 0x5
    }

    /// <summary>
    /// Specifies how texel values are combined with others.
    /// </summary>
    public enum TextureOperation {
        /// <summary>
        /// The colours are multiplied.
        /// </summary>
        Multiply = 0x0,

        /// <summary>
        /// The colours are added (with clamping).
        /// </summary>
        Add = 0x1,

        /// <summary>
        /// One colour is subtracted from another (with clamping).
        /// </summary>
        Subtract = 0x2,

        /// <summary>
        /// The colours are divided.
        /// </summary>
        Divide = 0x3,

        /// <summary>
        /// Used where SmoothAdd = (A1 + A2 ) - ( A1 * A2 ).
        /// </summary>
        SmoothAdd = 0x4,

        /// <summary>
        /// Used where SignedAdd = A1 + (A2 - 0.5).
        /// </summary>
        SignedAdd = 0x5
    }

    /// <summary>
    /// Enumerates the types of texture that can be used in a material.
    /// </summary>
    public enum TextureType : uint {
        /// <summary>
        /// A texture of none.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// A texture of diffuse type.
        /// </summary>
        Diffuse = 0x1,

        /// <summary>
        /// A texture of specular type.
        /// </summary>
        Specular = 0x2,

        /// <summary>
        /// A texture of ambient type.
        /// </summary>
        Ambient = 0x3,

        /// <summary>
        /// A texture of emissive type.
        /// </summary>
        Emissive = 0x4,

        /// <summary>
        /// A texture of height map type.
        /// </summary>
        Height = 0x5,

        /// <summary>
        /// A texture of normal map type.
        /// </summary>
        Normals = 0x6,

        /// <summary>
        /// Amount of glossiness.
        /// </summary>
        Shininess = 0x7,

        /// <summary>
        /// A texture of opacity type.
        /// </summary>
        Opacity = 0x8,

        /// <summary>
        /// A texture of displacement type.
        /// </summary>
        Displacement = 0x9,

        /// <summary>
        /// A texture of lightmap type.
        /// </summary>
        Lightmap = 0xA,

        /// <summary>
        /// A texture of reflecton type.
        /// </summary>
        Reflection = 0xB,

        /// <summary>
        /// A texture of unknown type.
        /// </summary>
        Unknown = 0xC
    }

    /// <summary>
    /// Defines how texture coordinates outside the [0...1] range are handled.
    /// </summary>
    public enum TextureWrapMode {
        /// <summary>
        /// A texture coordinate u|v is mapped to: (u % 1, v % 1)
        /// </summary>
        Wrap = 0x0,
        
        /// <summary>
        /// A texture coordinate u|v is clamped to the [0...1] range.
        /// </summary>
        Clamp = 0x1,
        
        /// <summary>
        /// A texture coordinate u|v becomes (u % 1, v % 1) if (u - (u % 1)) % 2 is zero and 
        /// (1 - (u % 1), 1 - (v % 1)) otherwise.
        /// </summary>
        Mirror = 0x2,
        
        /// <summary>
        /// If the texture coordinates for a pixel are outside [0...1] the texture is not 
        /// applied to that particular pixel.
        /// </summary>
        Decal = 0x3,
    }

    /// <summary>
    /// A 2D UV transform represented by scaling, rotation, and then translation in UV space.
    /// </summary>
    [Serializable]
    public struct UVTransform {
        /// <summary>
        /// UV translation.
        /// </summary>
        public Vector2D Translation;

        /// <summary>
        /// UV scaling.
        /// </summary>
        public Vector2D Scaling;

        /// <summary>
        /// UV rotation.
        /// </summary>
        public float Rotation;
    }

    /// <summary>
    /// Describes what transform properties are valid.
    /// </summary>
    [Flags]
    public enum UVTransformFlags {
        /// <summary>
        /// Scaling is valid.
        /// </summary>
        Scaling = 0x1,

        /// <summary>
        /// Rotation is valid.
        /// </summary>
        Rotation = 0x2,

        /// <summary>
        /// Translation is valid.
        /// </summary>
        Translation = 0x4
    }
}
