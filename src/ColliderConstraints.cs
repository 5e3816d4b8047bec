/*
 * Changes a skinned model at runtime, resolving paths from the transform of the
 * ModelSkinController found on this object or a parent. InsertBones splices extra transforms into
 * the bone arrays of chosen SkinnedMeshRenderers right after a named bone when it wakes, and takes
 * them out again when destroyed. AddDynamicColliders adds colliders found on the model to
 * DynamicBone components under this object, one pair of paths at a time.
 */
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using RoR2BepInExPack;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace EulaFalseSon
{
    public class InsertBones : MonoBehaviour
    {
        /// <summary>
        /// Only renderers that were actually changed are listed, so OnDestroy undoes only those.
        /// </summary>
        private readonly List<SkinnedMeshRenderer> modifiedRenderers = new List<SkinnedMeshRenderer>();

        public string afterPath;
        public List<string> rendererPaths = new List<string>();
        public List<Transform> newBones = new List<Transform>();

        public void Awake()
        {            
            var fsRoot = GetComponentInParent<ModelSkinController>().transform;
            var relativeBone = fsRoot.Find(afterPath);
            foreach (var path in rendererPaths)
            {
                var renderer = fsRoot.Find(path)?.GetComponent<SkinnedMeshRenderer>();
                if (renderer)
                {
                    var oldBones = renderer.bones;
                    // IndexOf gives -1 when the bone is absent, so index becomes 0 and that
                    // renderer is skipped.
                    var index = Array.IndexOf(oldBones, relativeBone) + 1;
                    if (index != 0)
                    {
                        Array.Resize(ref oldBones, oldBones.Length + newBones.Count);

                        // Shifts the tail right to open a gap. With bones [A,B,C], B as
                        // relativeBone and two new bones: index 2, resize gives [A,B,C,null,null],
                        // the copy moves one element to give [A,B,C,null,C], and CopyTo then gives
                        // [A,B,N1,N2,C].
                        Array.Copy(oldBones, index, oldBones, index + newBones.Count, oldBones.Length - newBones.Count - index);

                        newBones.CopyTo(oldBones, index);

                        renderer.bones = oldBones;
                        modifiedRenderers.Add(renderer);
                    }
                }
            }
        }

        public void OnDestroy()
        {
            foreach (var renderer in modifiedRenderers)
            {
                if (renderer)
                {
                    var oldBones = renderer.bones;
                    // Removal starts where this component's own transform sits in the array. It
                    // only reverses Awake when that transform is the first entry of newBones.
                    var index = Array.IndexOf(oldBones, transform);

                    Array.Copy(oldBones, index + newBones.Count, oldBones, index, oldBones.Length - index - newBones.Count);

                    Array.Resize(ref oldBones, oldBones.Length - newBones.Count);

                    renderer.bones = oldBones;
                }
            }
            modifiedRenderers.Clear();
        }
    }

    public class AddDynamicColliders : MonoBehaviour
    {
        public List<PathPair> pathPairs = new List<PathPair>();

        public void Awake()
        {
            var modelSkinController = GetComponentInParent<ModelSkinController>();
            foreach (var pair in pathPairs)
            {
                // An empty path1 means the DynamicBone on this object itself. Otherwise path1 is
                // relative to this object, while path2 is relative to the skin controller's root.
                var dynamicBoneTransform = pair.path1 == string.Empty ? transform : transform.Find(pair.path1);
                var colliderTransform = modelSkinController.transform.Find(pair.path2);
                if (dynamicBoneTransform && colliderTransform && dynamicBoneTransform.TryGetComponent(out DynamicBone dynamicBone) && colliderTransform.TryGetComponent(out DynamicBoneCollider dynamicBoneCollider))
                {
                    // Pairs whose paths or components are missing are skipped silently. There is
                    // no duplicate check.
                    dynamicBone.m_Colliders.Add(dynamicBoneCollider);
                }
            }
        }
    }

    /// <summary>
    /// Serializable, so the pairs can be filled in as a list on the component.
    /// </summary>
    [Serializable]
    public struct PathPair
    {
        public string path1;
        public string path2;
    }
}
