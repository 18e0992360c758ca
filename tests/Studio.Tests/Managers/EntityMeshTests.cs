/*
 * Builds a quad mesh entity of four vertices and two triangles and converts it to a Unity mesh. It
 * checks that each material index becomes a submesh, the vertex and bone weight counts that follow
 * from that, and that blend shape channels keep their order. A mesh with no vertices converts to
 * null.
 */
using System.Numerics;
using Entities;
using Entities.Components;
using EntityTypes.BlendShapes;
using Studio2.Scripts.Utilities;
using Xunit;

namespace Studio.Tests.Managers
{
    public class EntityMeshTests
    {
        /// <summary>
        /// Two triangles over four corners, with four default bone weights so the conversion has
        /// one weight per source vertex.
        /// </summary>
        static MeshComponent Quad(int[] materialIndices)
        {
            var mesh = new Entity("Quad").AddComponent<MeshComponent>();
            mesh.vertices = new[] { Vector3.Zero, Vector3.UnitX, new Vector3(1, 1, 0), Vector3.UnitY };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.materialIndices = materialIndices;
            mesh.boneWeights = new EntityTypes.Bones.BoneWeight[4];
            return mesh;
        }

        [Fact]
        public void EachMaterialOfAMeshBecomesASubmesh()
        {
            var unityMesh = EntityHelper.ConvertToUnity("quad", Quad(new[] { 0, 1 }));

            Assert.Equal(2, unityMesh.subMeshCount);
            // Six vertices from four: with two submeshes of one triangle each, each submesh gets
            // its own 3 vertices, 3 + 3.
            Assert.Equal(6, unityMesh.vertexCount);
            Assert.Equal(new UnityEngine.Vector3(1, 1, 0), unityMesh.vertices[2]);
            Assert.Equal(6, unityMesh.boneWeights.Length); // one a vertex, in the submeshes' order
        }

        [Fact]
        public void AMeshWithBlendShapesAndNoNormalsGetsThemAll()
        {
            var quad = Quad(null);
            BlendshapeChannel Channel(string name, bool absolute) => new() { name = name, Shapes = new[] { new BlendshapeShape { isAbsolute = absolute, vertices = new[] { Vector3.One }, vertexIndices = new[] { 3 } } } };
            quad.blendshapes = new[] { new Blendshape { blendshapeChannels = new[] { Channel("Smile", true), Channel("Blink", false) } } };
            // Blink is the second channel, after Smile, so its index is 1.
            Assert.Equal(1, EntityHelper.ConvertToUnity("quad", quad).GetBlendShapeIndex("Blink"));
        }

        [Fact]
        public void AMeshWithoutVerticesGivesNoUnityMesh()
        {
            var quad = Quad(null);
            quad.vertices = null;
            Assert.Null(EntityHelper.ConvertToUnity("empty", quad));
        }
    }
}
