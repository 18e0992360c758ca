/*
 * Bakes two extra UV channels into a skinned mesh that tag which vertices are driven by the head
 * hierarchy (channel 2) and by either hand hierarchy (channel 3). Initialize stores the renderer
 * and humanoid component and runs the bake at once. Bone names come from a walk of the humanoid
 * entity tree and are matched by name against the renderer's bone transforms. A vertex is flagged
 * when any of its bone influences hits the matched set.
 */
using Entities;
using Entities.Components;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System.Linq;
using TMPro;
using EntityTypes.Animation;

namespace Studio2.Scripts.Views.Entities3DView
{
    public class CreateSecondaryUVs : MonoBehaviour
    {
        private SkinnedMeshRenderer _meshRenderer = null;
        private HumanoidComponent _humanoidComponent = null;

        public void Initialize(SkinnedMeshRenderer meshRenderer, HumanoidComponent humanoidComponent)
        {
            _humanoidComponent = humanoidComponent;
            _meshRenderer = meshRenderer;
            CreateSecondaryUVWithAlphaValue();
        }

        private void CreateSecondaryUVWithAlphaValue()
        {
            // sharedMesh is the mesh asset itself, so these UVs are seen by every renderer that
            // shares it.
            Mesh mesh = _meshRenderer.sharedMesh;
            Vector3[] inVertices = mesh.vertices;
            var bonesPerVertex = mesh.GetBonesPerVertex();

            // A mesh with no per-vertex bone counts has no skin data to test, so both channels are
            // left untouched.
            if (bonesPerVertex.Length == 0)
            {
                return;
            }

            var boneWeights = mesh.GetAllBoneWeights();

            List<Vector2> uvsForHands = CalculateUVsForBoneList(GetHandsHierarchy(), inVertices, bonesPerVertex, boneWeights);
            List<Vector2> uvsForFace = CalculateUVsForBoneList(GetFaceHierarchy(), inVertices, bonesPerVertex, boneWeights);

            mesh.SetUVs(2, uvsForFace);
            mesh.SetUVs(3, uvsForHands);
        }

        /// <summary>
        /// Each UV's x is the vertex's normalized centre position in the vertex list; for example,
        /// 4 vertices give 0.125, 0.375, 0.625 and 0.875. The y is 1 if any influence of that
        /// vertex uses a matched bone, otherwise 0, and the weight amount is not checked.
        /// </summary>
        private List<Vector2> CalculateUVsForBoneList(List<string> bonesNamesToSearch, Vector3[] inVertices, Unity.Collections.NativeArray<byte> bonesPerVertex, Unity.Collections.NativeArray<BoneWeight1> boneWeights)
        {
            // Cursor into the flat boneWeights array, advanced by each vertex's bone count. It
            // lines up only because ToList evaluates the Select in vertex order.
            int boneWeightIndex = 0;
            Transform[] bones = _meshRenderer.bones;
            List<int> bonesToSearch = new();
            
            List<string> boneNames = bonesNamesToSearch;
            for (int i = 0; i < bones.Length; i++)
            {
                Transform transform = bones[i];
                // Matching is by name, so any renderer bone with the same name as a hierarchy bone
                // is included.
                if (boneNames.Contains(transform.name))
                {
                    bonesToSearch.Add(i);
                }
            }

            return Enumerable.Range(0, inVertices.Length).Select((vertIndex) =>
            {
                Vector2 v = Vector2.right * (vertIndex + 0.5f) / inVertices.Length;
                byte bonesPerVertexCount = bonesPerVertex[vertIndex];
                bool isHandCandidate = false;
                for (byte i = 0; i < bonesPerVertexCount; i++)
                {
                    BoneWeight1 weight = boneWeights[boneWeightIndex];
                    if (bonesToSearch.Contains(weight.boneIndex))
                    {
                        isHandCandidate = true;
                    }
                    boneWeightIndex += 1;
                }
                v.y = System.Convert.ToSingle(isHandCandidate);
                return v;
            }).ToList();
        }

        private List<string> GetHandsHierarchy()
        {
            List<string> boneNames = new List<string>();

            // Both hands and all their descendants go into one list, so channel 3 does not
            // distinguish left from right.
            Entities.Entity leftHand = _humanoidComponent.GetBoneEntity(HumanBodyBone.LeftHand);
            boneNames.Add(leftHand.name);
            boneNames.AddRange(GetRecursiveChildrenBones(leftHand.children));

            Entities.Entity rightHand = _humanoidComponent.GetBoneEntity(HumanBodyBone.RightHand);
            boneNames.Add(rightHand.name);
            boneNames.AddRange(GetRecursiveChildrenBones(rightHand.children));

            return boneNames;
        }

        private List<string> GetFaceHierarchy()
        {
            List<string> boneNames = new List<string>();

            Entities.Entity head = _humanoidComponent.GetBoneEntity(HumanBodyBone.Head);

            boneNames.Add(head.name);
            boneNames.AddRange(GetRecursiveChildrenBones(head.children));

            return boneNames;
        }

        /// <summary>
        /// Depth-first pre-order: each child's name comes before the names in its subtree.
        /// </summary>
        private List<string> GetRecursiveChildrenBones(Entities.Abstractions.Generics.EventList<Entity> children)
        {
            List<string> names = new List<string>();

            foreach (Entity child in children)
            {
                names.Add(child.name);
                names.AddRange(GetRecursiveChildrenBones(child.children));
            }
            return names;
        }
    }
}
