/*
 * Gives one skin its own item display placement for four items: the two glasses items, the hoof
 * and the lunar sun item. For each item it builds a DisplayRuleGroup and registers it against the
 * skin through SkinIDRS.AddGroupOverride, keyed by the item's ItemDef. Display prefabs and item
 * definitions are loaded from Addressables synchronously, so each WaitForCompletion blocks until
 * that asset is ready. The result is that these items sit where this model needs them while other
 * items keep their usual rules.
 */
using R2API;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static RoR2BepInExPack.GameAssetPathsBetter;

namespace EulaFalseSon
{
    public static class CustomIDRS
    {
        /// <summary>
        /// Call once per skin; calling again registers the same overrides again.
        /// </summary>
        public static void Init(SkinDef skinDef)
        {
            // Position, angles and scale are in the local space of the child named by childName.
            DisplayRuleGroup critGlasses = new DisplayRuleGroup
            {
                rules = new[]
                {
                    new ItemDisplayRule
                    {
                        // ParentedPrefab rules attach the follower prefab to the named child.
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_CritGlasses.DisplayGlasses_prefab).WaitForCompletion(),
                        childName = "Head",
                        localPos = new Vector3(0f, 0.10936f, 0.18025f),
                        localAngles = new Vector3(0f, 0f, 0f),
                        localScale = new Vector3(0.35325f, 0.28104f, 0.38981f)
                    }
                }
            };
            // The ItemDef is loaded separately from the display prefab because the override is
            // keyed by the item, not the prefab.
            SkinIDRS.AddGroupOverride(skinDef, Addressables.LoadAssetAsync<ItemDef>(RoR2_Base_CritGlasses.CritGlasses_asset).WaitForCompletion(), critGlasses);

            // Same head attachment as the ordinary glasses, with a slightly forward position and a
            // more uniform scale.
            DisplayRuleGroup critGlassesVoid = new DisplayRuleGroup
            {
                rules = new[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC1_CritGlassesVoid.DisplayGlassesVoid_prefab).WaitForCompletion(),
                        childName = "Head",
                        localPos = new Vector3(0f, 0.11455f, 0.21335f),
                        localAngles = new Vector3(0f, 0f, 0f),
                        localScale = new Vector3(0.33802f, 0.33288f, 0.33288f)
                    }
                }
            };
            SkinIDRS.AddGroupOverride(skinDef, Addressables.LoadAssetAsync<ItemDef>(RoR2_DLC1_CritGlassesVoid.CritGlassesVoid_asset).WaitForCompletion(), critGlassesVoid);

            // The hoof pairs a prefab on the right calf with a LimbMask rule for RightCalf, so
            // both rules apply together whenever the item shows.
            DisplayRuleGroup hoof = new DisplayRuleGroup
            {
                rules = new[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_Hoof.DisplayHoof_prefab).WaitForCompletion(),
                        childName = "CalfR",
                        localPos = new Vector3(0.04724f, 0.50981f, -0.08234f),
                        localAngles = new Vector3(78.04988f, 255.8448f, 344.5464f),
                        localScale = new Vector3(0.1182f, 0.1182f, 0.1182f)
                    },
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.LimbMask,
                        limbMask = LimbFlags.RightCalf
                    }
                }
            };
            SkinIDRS.AddGroupOverride(skinDef, Addressables.LoadAssetAsync<ItemDef>(RoR2_Base_Hoof.Hoof_asset).WaitForCompletion(), hoof);

            // Two prefabs are attached, one on the head and one on the chest, and a head limb mask
            // is applied with them.
            DisplayRuleGroup lunarSun = new DisplayRuleGroup
            {
                rules = new[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC1_LunarSun.DisplaySunHead_prefab).WaitForCompletion(),
                        childName = "Head",
                        localPos = new Vector3(0.001f, 0.187f, 0.021f),
                        localAngles = new Vector3(0f, 0f, 0f),
                        localScale = new Vector3(1.43f, 1.43f, 1.43f)
                    },
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC1_LunarSun.DisplaySunHeadNeck_prefab).WaitForCompletion(),
                        childName = "Chest",
                        localPos = new Vector3(-0.0335f,0.44599f,-0.06942f),
                        localAngles = new Vector3(356.6249f, 294.6834f, 10.02648f),
                        localScale = new Vector3(1.57491f,1.23561f,1.57491f)
                    },
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.LimbMask,
                        limbMask = LimbFlags.Head
                    }
                }
            };
            // The group is registered only after all three rules are built, so they apply as one
            // set.
            SkinIDRS.AddGroupOverride(skinDef, Addressables.LoadAssetAsync<ItemDef>(RoR2_DLC1_LunarSun.LunarSun_asset).WaitForCompletion(), lunarSun);
        }
    }
}
