// Parameters of the native surface reconstruction and of its voxel grid.
using System;

namespace BrisaLio {
    [Serializable]
    public class ReconstructionSettings {
        public int nn_points;
        public int samplePerNode;
        public int depth;
        public float scale;
        public float radius;
        public VoxelSetting voxelSetting = new VoxelSetting();

        [Serializable]
        public class VoxelSetting {
            public int maxNrOfVoxel;
            public int samplePerVoxel;
            public float voxelSize;
        }
    }
}
