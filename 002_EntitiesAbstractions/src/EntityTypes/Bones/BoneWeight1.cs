namespace EntityTypes.Bones {
    /// <summary>Any number of bone influences of one vertex.</summary>
    public struct BoneWeight1 {
        public int[] indices;
        public float[] weights;
    }
}
