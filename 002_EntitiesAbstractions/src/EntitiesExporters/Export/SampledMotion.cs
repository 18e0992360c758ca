using System.Collections.Generic;
using System.Numerics;

namespace EntitiesExporters.Export {
    /// <summary>A skeleton and its poses, frame by frame, as the writers take them. Local poses are relative to the
    /// exported parent joint (root: world); world poses are in the scene's space. Metres throughout.</summary>
    public class SampledMotion {
        public string Name { get; set; }
        public double FrameRate { get; set; }
        /// <summary>Seconds of the first frame (zero when the animation starts at time zero).</summary>
        public double StartTime { get; set; }
        public List<string> JointNames { get; } = new List<string>();
        /// <summary>The parent of each joint, -1 for the root; parents come before their children.</summary>
        public List<int> ParentIndices { get; } = new List<int>();
        public Vector3[] RestPositions { get; set; }
        public Quaternion[] RestRotations { get; set; }
        public List<Vector3[]> LocalPositions { get; } = new List<Vector3[]>();
        public List<Quaternion[]> LocalRotations { get; } = new List<Quaternion[]>();
        public List<Vector3[]> WorldPositions { get; } = new List<Vector3[]>();
        public List<Quaternion[]> WorldRotations { get; } = new List<Quaternion[]>();

        public int FrameCount => LocalPositions.Count;
        public int JointCount => JointNames.Count;
    }
}
