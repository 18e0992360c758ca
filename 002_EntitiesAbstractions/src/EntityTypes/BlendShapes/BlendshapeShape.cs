using System.Numerics;

namespace EntityTypes.BlendShapes {
    /// <summary>One target shape of a channel: the moved vertices (and normals) with the mesh indices they move.</summary>
    public class BlendshapeShape {
        public float frameWeight = 100f;
        public bool isAbsolute;
        public Vector3[] vertices;
        public Vector3[] normals;
        public int[] vertexIndices;
        public int[] normalIndices;

        public int numberOfDiffPoints => vertices?.Length ?? 0;
        public int numberOfDiffNormals => normals?.Length ?? 0;

        public int GetDiffIndexToVertexIndex(int diffIndex) => vertexIndices == null ? diffIndex : vertexIndices[diffIndex];

        public int GetDiffIndexToNormalIndex(int diffIndex) => normalIndices == null ? diffIndex : normalIndices[diffIndex];
    }
}
