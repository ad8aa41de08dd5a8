using System;
using System.Linq;

namespace Assimp.Unmanaged {
    /// <summary>
    /// Represents a predefined rotation and position curve for a specific time frame.
    /// </summary>
    public struct AiAnimation {
        /// <summary>
        /// The name of the animation. If the modeling package this data was
        /// exported from does support only single animations, this will be empty.
        /// </summary>
        public AiString Name;

        /// <summary>
        /// Duration of the animation in ticks.
        /// </summary>
        public double Duration;

        /// <summary>
        /// Ticks per second. 0 if not specified in the imported file
        /// </summary>
        public double TicksPerSecond;

        /// <summary>
        /// The number of bone animation channels.
        /// </summary>
        public uint NumChannels;

        /// <summary>
        /// The bone animation channels.
        /// </summary>
        public IntPtr Channels;

        /// <summary>
        /// The number of mesh animation channels.
        /// </summary>
        public uint NumMeshChannels;

        /// <summary>
        /// The mesh animation channels.
        /// </summary>
        public IntPtr MeshChannels;
    }
}
