// Stand-in for the game's own assembly (RoR2 with its ContentManagement, Skills, UI and ExpansionManagement
// namespaces, and the DynamicBone types it ships), which no registry serves: skins, the body and survivor
// catalogs, the language and item displays, doing only what the plug-in, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour.HookGen;
using UnityEngine;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public GameObject rootObject;
        public Sprite icon;
        public UnlockableDef unlockableDef;
        public SkinDef[] baseSkins;
        public SkinDefParams skinDefParams;

        /// <summary>
        /// Hookable: runs its own part through every hook added for it.
        /// </summary>
        public void Apply(GameObject modelObject) =>
            HookEndpointManager.Chain<SkinDef, GameObject>(typeof(SkinDef).GetMethod(nameof(Apply)), ApplyOwn)(this, modelObject);

        /// <summary>
        /// Light, minion and projectile ghost replacements are never read here, and renderer infos
        /// set sharedMaterial directly, while the game's SkinDef writes renderer and light infos
        /// onto the model's CharacterModel.
        /// </summary>
        private static void ApplyOwn(SkinDef self, GameObject modelObject)
        {
            var skinParams = self.skinDefParams;
            foreach (var activation in skinParams.gameObjectActivations)
            {
                if (activation.spawnPrefabOnModelObject)
                {
                    var instance = Instantiate(activation.prefab, activation.gameObject.transform);
                    instance.transform.localPosition = activation.localPosition;
                    instance.transform.localEulerAngles = activation.localRotation;
                    instance.transform.localScale = activation.localScale;
                    modelObject.GetComponent<ModelSkinController>()?.spawned.Add(instance);
                }
                else
                {
                    activation.gameObject.SetActive(activation.shouldActivate);
                }
            }
            foreach (var info in skinParams.rendererInfos)
            {
                info.renderer.sharedMaterial = info.defaultMaterial;
            }
            foreach (var replacement in skinParams.meshReplacements)
            {
                if (replacement.renderer is SkinnedMeshRenderer renderer)
                {
                    renderer.sharedMesh = replacement.mesh;
                }
            }
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public CharacterModel.LightInfo[] lightReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
            public bool spawnPrefabOnModelObject;
            public GameObject prefab;
            public Vector3 localPosition;
            public Vector3 localRotation;
            public Vector3 localScale;
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement { }

        public struct ProjectileGhostReplacement { }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;

        internal readonly List<GameObject> spawned = new List<GameObject>();

        /// <summary>
        /// Destroys what the skin applied before had spawned on this model, newest first, then applies
        /// skins[skinIndex] to this model.
        /// </summary>
        public void ApplySkin(int skinIndex)
        {
            for (var i = spawned.Count - 1; i >= 0; i--)
            {
                Destroy(spawned[i]);
            }
            spawned.Clear();
            skins[skinIndex].Apply(gameObject);
        }
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public bool hideOnDeath;
            public bool ignoresMaterialOverrides;
        }

        public struct LightInfo { }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static readonly ResourceAvailability availability = new ResourceAvailability();

        /// <summary>
        /// The host's part: replaces the body prefabs set before.
        /// </summary>
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs) => bodyPrefabs = newBodyPrefabs;

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(p => p.name == bodyName);
    }

    public class ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
            }
            else
            {
                onAvailable += callback;
            }
        }

        public void MakeAvailable()
        {
            if (!available)
            {
                available = true;
                onAvailable?.Invoke();
                onAvailable = null;
            }
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
    }

    public static class Util
    {
        public static string BuildPrefabTransformPath(Transform root, Transform transform)
        {
            var names = new List<string>();
            for (var each = transform; each != null && each != root; each = each.parent)
            {
                names.Insert(0, each.name);
            }
            return string.Join("/", names);
        }
    }

    public class Language
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>
        /// Hookable: runs its own part through every hook added for it. Its own part loads nothing, as
        /// the game's language files are not part of the stand-in.
        /// </summary>
        public void LoadStrings() => HookEndpointManager.Chain<Language>(typeof(Language).GetMethod(nameof(LoadStrings)), self => { })(this);

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out var localized) ? localized : token;
    }

    public class ItemDef : ScriptableObject { }

    public class UnlockableDef : ScriptableObject { }

    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }

    [Flags]
    public enum LimbFlags { None = 0, Head = 1, RightCalf = 2 }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
        public LimbFlags limbMask;
    }

    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public static SurvivorDef[] survivorDefs = Array.Empty<SurvivorDef>();
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject { }
}

namespace RoR2.UI
{
    public class HUD : MonoBehaviour { }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject { }
}

public class DynamicBone : MonoBehaviour
{
    public List<DynamicBoneCollider> m_Colliders = new List<DynamicBoneCollider>();
}

public class DynamicBoneCollider : MonoBehaviour { }
