/*
 * Fills the bone transformation array in the options of a given MwSkinAdditions.EventSub with
 * fixed entries. Each entry names a bone by its full path under FSArmature and gives two vectors,
 * and one entry also gives a second bone path where the others pass default.
 */
using R2API.Skins;
using UnityEngine;

namespace EulaFalseSon
{
    public static class BoneTransformations
    {
        /// <summary>
        /// eventSub and its options object must already exist, or the assignment throws.
        /// </summary>
        public static void Init(MwSkinAdditions.EventSub eventSub)
        {
            // Assigning replaces any array already set rather than adding to it. The left and
            // right clavicle and hand entries carry equal values, while the shin entries differ
            // only in the third argument.
            eventSub.options.boneTransformations = new MwSkinAdditions.BoneTransformation[]
            {
                new MwSkinAdditions.BoneTransformation("FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/L_Clav", Vector3.one * 0.78f, new Vector3(0f, -0.3f, 0f), default),
                new MwSkinAdditions.BoneTransformation("FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/L_Clav/L_Upperarm/L_Forearm/L_Hand", Vector3.one * 0.8f, Vector3.zero, default),
                new MwSkinAdditions.BoneTransformation("FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/R_Clav", Vector3.one * 0.78f, new Vector3(0f, -0.3f, 0f), default),
                new MwSkinAdditions.BoneTransformation("FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/R_Clav/R_Upperarm/R_Forearm/R_Hand", Vector3.one * 0.8f, Vector3.zero, default),

                new MwSkinAdditions.BoneTransformation("FSArmature/Root/Hips/L_Thigh/L_Shin", new Vector3(1f, 1.5f, 1f), new Vector3(0.06f, 0.06f, 0), default),
                new MwSkinAdditions.BoneTransformation("FSArmature/Root/Hips/R_Thigh/R_Shin", new Vector3(1f, 1.5f, 1f), Vector3.zero, default),

                new MwSkinAdditions.BoneTransformation("FSArmature/Root/Hips/Spine1", Vector3.one, new Vector3(0f, -0.3f, 0f), "FSArmature/Root/Hips"),
                new MwSkinAdditions.BoneTransformation("FSArmature/Root", Vector3.one * 0.7f, new Vector3(0f, 0.3f, 0f), default),
            };
        }
    }
}
