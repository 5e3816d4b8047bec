/*
 * Main builds the game through Host.CreateGame and keeps the body's model and its
 * ModelSkinController. It then loads the plug-in and prints the skins of the body and lobby
 * controllers, followed by the item display overrides of the last body skin. Next it wears that
 * last skin and prints the renderers, the spawned additions, the DynamicBone colliders and the
 * reshaped bones. Finally it wears skin 0 again and prints the renderers and bones, so the two
 * states can be compared. LoadStrings must run after Host.LoadPlugin, because Language.LoadStrings
 * runs only the hooks added for it before the call.
 */
using System;
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;

namespace EulaFalseSon.Example
{
    /// <summary>
    /// The start: builds the game's world, loads the plug-in as the loader would, then wears the new
    /// skin and skin 0 again, printing what the plug-in did at each step.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Paths relative to the model root, read by PrintBones through Transform.Find; the first
        /// one is Host.SpineEnd with "L_Clav" appended.
        /// </summary>
        private static readonly string[] reshapedBones = { Host.SpineEnd + "L_Clav", "FSArmature/Root/Hips/R_Thigh/R_Shin", "FSArmature/Root" };

        public static void Main()
        {
            var survivorDef = Host.CreateGame();
            // The model is the GameObject at the body prefab's ModelLocator.modelTransform, and
            // the body's skin controller sits on that same object.
            var model = survivorDef.bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            var bodyController = model.GetComponent<ModelSkinController>();
            PrintRenderers("Before", model);

            Host.LoadPlugin();
            var language = new Language();
            language.LoadStrings();
            // GetComponentInChildren without includeInactive returns the first active controller
            // under the display prefab.
            foreach (var controller in new[] { bodyController, survivorDef.displayPrefab.GetComponentInChildren<ModelSkinController>() })
            {
                Console.WriteLine($"Skins of {controller.transform.parent.name}:");
                foreach (var skin in controller.skins)
                {
                    // An unknown token prints as the token itself, and a null or empty baseSkins
                    // prints "none".
                    Console.WriteLine($"  {skin.name} \"{language.GetLocalizedStringByToken(skin.nameToken)}\", base skin {skin.baseSkins?.FirstOrDefault()?.name ?? "none"}");
                }
            }

            Console.WriteLine("Item display overrides:");
            // The plug-in's skin is appended after the existing ones, so Last() picks it, as the
            // tests check at index 1.
            foreach (var (item, group) in SkinIDRS.GetGroupOverrides(bodyController.skins.Last()))
            {
                Console.WriteLine($"  {item.name}: " + string.Join(", ", group.rules.Select(r => r.ruleType == ItemDisplayRuleType.LimbMask ? $"limb mask {r.limbMask}" : $"{r.followerPrefab.name} on {r.childName}")));
            }

            // ApplySkin first destroys what the previous skin spawned, then applies the chosen
            // skin.
            bodyController.ApplySkin(bodyController.skins.Length - 1);
            PrintRenderers("While worn", model);
            var renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach (var addition in model.GetComponentsInChildren<RemoveClone>(true))
            {
                Console.WriteLine($"  spawned {addition.name} under {addition.transform.parent.name}");
                foreach (var renderer in renderers)
                {
                    // Only an index above 0 is printed, because the bone before the addition is
                    // named; for example, bones [Root, Hips, addition] give index 2 and print
                    // "after Hips", while -1 means the renderer does not use it.
                    var index = Array.IndexOf(renderer.bones, addition.transform);
                    if (index > 0)
                    {
                        Console.WriteLine($"    {renderer.name}: {addition.GetComponent<InsertBones>().newBones.Count} bones inserted after {renderer.bones[index - 1].name}");
                    }
                }
            }
            foreach (var dynamicBone in model.GetComponentsInChildren<DynamicBone>(true))
            {
                // Both the bone and its colliders are shown as slash paths below the model root.
                Console.WriteLine($"  DynamicBone {Path(model, dynamicBone)} collides with {string.Join(", ", dynamicBone.m_Colliders.Select(c => Path(model, c)))}");
            }
            PrintBones(model);

            // Wearing skin 0 again shows whether the additions are removed and the bones restored;
            // the tests expect scale one and position zero.
            bodyController.ApplySkin(0);
            PrintRenderers("After skin 0", model);
            PrintBones(model);
        }

        /// <summary>
        /// Includes inactive renderers, and a material without a shader prints "no shader".
        /// </summary>
        private static void PrintRenderers(string when, GameObject model)
        {
            Console.WriteLine($"{when}:");
            foreach (var renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                Console.WriteLine($"  {renderer.name}: material {renderer.sharedMaterial.name} on {renderer.sharedMaterial.shader?.name ?? "no shader"}, mesh {renderer.sharedMesh.name}, {renderer.bones.Length} bones");
            }
        }

        private static void PrintBones(GameObject model)
        {
            foreach (var path in reshapedBones)
            {
                var bone = model.transform.Find(path);
                Console.WriteLine($"  {bone.name}: scale {bone.localScale}, position {bone.localPosition}");
            }
        }

        /// <summary>
        /// The path excludes the root's own name; for example, a component at Model/A/B with model
        /// Model gives "A/B".
        /// </summary>
        private static string Path(GameObject model, Component component) => Util.BuildPrefabTransformPath(model.transform, component.transform);
    }
}
