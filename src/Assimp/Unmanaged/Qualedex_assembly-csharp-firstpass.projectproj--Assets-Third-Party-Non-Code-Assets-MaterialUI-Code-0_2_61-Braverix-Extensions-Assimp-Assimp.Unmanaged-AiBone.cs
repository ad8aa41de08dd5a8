using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Assimp.Unmanaged {
    /// <summary>
    /// Represents a single bone of a mesh.
    /// A bone has a name by which it can be found in the frame hierarchy and 
    /// by which it can be addressed by animations. In addition it has a number 
    /// of influences on vertices, and a matrix relating the mesh space 
    /// position of the vertex to the position of the bone at the time of binding.
    /// </summary>
    public struct AiBone {
        /// <summary>
        /// The name of the bone.
        /// </summary>
        public AiString Name;

        /// <summary>
        /// The number of vertex weights.
        /// </summary>
        public uint NumWeights;

        /// <summary>
        /// The vertex weights, indexed by vertex ID.
        /// </summary>
        public IntPtr Weights;

        /// <summary>
        /// The matrix that transforms from mesh space to bone space in bind pose.
        /// </summary>
        public Matrix4x4 OffsetMatrix;
    }
}
