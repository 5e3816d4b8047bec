using System;
using System.Collections.Generic;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using UnityEngine;

namespace MwSkinAdditions
{
    /// <summary>
    /// One bone's reshaping. path and parentPath are relative to the model; a parentPath that is null
    /// or names the bone's own parent keeps the parent.
    /// </summary>
    public struct BoneTransformation
    {
        public readonly string path;
        public readonly Vector3 scale;
        public readonly Vector3 position;
        public readonly string parentPath;

        public BoneTransformation(string path, Vector3 scale, Vector3 position, string parentPath)
        {
            this.path = path;
            this.scale = scale;
            this.position = position;
            this.parentPath = parentPath;
        }
    }

    public class Options
    {
        public BoneTransformation[] boneTransformations = Array.Empty<BoneTransformation>();
    }

    /// <summary>
    /// Reshapes the skeleton of each model that one of skinDefs is applied to, and puts it back when
    /// another skin is applied to that model.
    /// </summary>
    public class EventSub
    {
        public readonly Options options = new Options();

        /// <summary>
        /// A slot is null when its skin could not be added.
        /// </summary>
        public SkinDef[] skinDefs;

        public void Init()
        {
            HookEndpointManager.Add(typeof(SkinDef).GetMethod("Apply"), new Action<Action<SkinDef, GameObject>, SkinDef, GameObject>(SkinDefApply));
        }

        private void SkinDefApply(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig.Invoke(self, modelObject);

            // The change made before is undone first, so a second apply, Init or EventSub never stacks it.
            var applied = modelObject.GetComponent<AppliedBoneTransformations>();
            if (applied)
            {
                UnityEngine.Object.Destroy(applied);
            }

            if (Array.IndexOf(skinDefs, self) >= 0)
            {
                modelObject.AddComponent<AppliedBoneTransformations>().Apply(options.boneTransformations);
            }
        }
    }

    /// <summary>
    /// Holds the original values and parents of the bones it changed under its model, and puts them
    /// back in OnDestroy.
    /// </summary>
    public class AppliedBoneTransformations : MonoBehaviour
    {
        private readonly List<(Transform bone, Vector3 localScale, Vector3 localPosition, Transform parent)> originals = new List<(Transform, Vector3, Vector3, Transform)>();

        /// <summary>
        /// A path the model lacks is skipped.
        /// </summary>
        public void Apply(BoneTransformation[] boneTransformations)
        {
            foreach (var boneTransformation in boneTransformations)
            {
                var bone = transform.Find(boneTransformation.path);
                if (!bone)
                {
                    continue;
                }

                originals.Add((bone, bone.localScale, bone.localPosition, bone.parent));
                bone.localScale = Vector3.Scale(bone.localScale, boneTransformation.scale);
                bone.localPosition += boneTransformation.position;

                var parent = boneTransformation.parentPath == null ? null : transform.Find(boneTransformation.parentPath);
                if (parent && parent != bone.parent)
                {
                    bone.parent = parent;
                }
            }
        }

        /// <summary>
        /// Newest first, so a bone changed twice gets its first values back. The list is cleared so a
        /// second call changes nothing.
        /// </summary>
        public void OnDestroy()
        {
            for (var i = originals.Count - 1; i >= 0; i--)
            {
                var original = originals[i];
                original.bone.parent = original.parent;
                original.bone.localScale = original.localScale;
                original.bone.localPosition = original.localPosition;
            }
            originals.Clear();
        }
    }
}
