using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace EulaFalseSon.Example
{
    /// <summary>
    /// The host's part, shared by the example and the tests: the world the game builds and the loader's
    /// loading of the plug-in.
    /// </summary>
    public static class Host
    {
        public const string SpineEnd = "FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/";

        private static readonly string[] bonePaths =
        {
            SpineEnd + "Neck/Head",
            SpineEnd + "Cape01/Cape02/Cape03/R_Cape01/R_Cape04",
            SpineEnd + "L_Clav/L_Upperarm/L_Forearm/L_Hand/L_Hand_Object/L_Weapon",
            SpineEnd + "R_Clav/R_Upperarm/R_Forearm/R_Hand/R_Hand_Object",
            "FSArmature/Root/Hips/L_Thigh/L_Shin",
            "FSArmature/Root/Hips/R_Thigh/R_Shin",
        };

        public static readonly string[] RendererNames = { "FalseSon_Body", "FalseSon_Cloth", "L_FalseSon_Weapon" };

        /// <summary>
        /// As the game: FalseSonBody with its model, a display prefab with its own copy of the model, and
        /// their SurvivorDef, set in BodyCatalog and ContentManager in place of what was set before.
        /// </summary>
        public static SurvivorDef CreateGame()
        {
            var body = new GameObject("FalseSonBody");
            body.AddComponent<ModelLocator>().modelTransform = CreateModel(body.transform);

            var survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = body;
            survivorDef.displayPrefab = new GameObject("FalseSonDisplay");
            CreateModel(survivorDef.displayPrefab.transform);

            BodyCatalog.SetBodyPrefabs(new[] { body });
            ContentManager.survivorDefs = new[] { survivorDef };
            return survivorDef;
        }

        /// <summary>
        /// The model holds the armature, the three skinned renderers whose bones are the armature's
        /// transforms in hierarchy order, and a ModelSkinController with one default skin.
        /// </summary>
        private static Transform CreateModel(Transform parent)
        {
            var model = Child(parent, "mdlFalseSon");
            foreach (var path in bonePaths)
            {
                var bone = model;
                foreach (var name in path.Split('/'))
                {
                    bone = bone.Find(name) ?? Child(bone, name);
                }
            }
            var bones = model.Find("FSArmature").GetComponentsInChildren<Transform>(true);

            var shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
            var skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
            skinParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[0];
            skinParams.rendererInfos = new CharacterModel.RendererInfo[RendererNames.Length];
            skinParams.meshReplacements = new SkinDefParams.MeshReplacement[RendererNames.Length];
            for (var i = 0; i < RendererNames.Length; i++)
            {
                var renderer = Child(model, RendererNames[i]).gameObject.AddComponent<SkinnedMeshRenderer>();
                renderer.bones = (Transform[])bones.Clone();
                renderer.sharedMaterial = new Material { name = "mat" + RendererNames[i], shader = shader };
                renderer.sharedMesh = new Mesh { name = RendererNames[i] + "Mesh" };
                skinParams.rendererInfos[i] = new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial };
                skinParams.meshReplacements[i] = new SkinDefParams.MeshReplacement { renderer = renderer, mesh = renderer.sharedMesh };
            }

            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = "skinFalseSonDefault";
            skin.nameToken = "FALSESON_SKIN_DEFAULT_NAME";
            skin.rootObject = model.gameObject;
            skin.skinDefParams = skinParams;
            model.gameObject.AddComponent<ModelSkinController>().skins = new[] { skin };
            return model;
        }

        private static Transform Child(Transform parent, string name)
        {
            var child = new GameObject(name).transform;
            child.parent = parent;
            return child;
        }

        /// <summary>
        /// As the loader, then the game: adds the plug-in to a new GameObject and makes the body catalog
        /// available.
        /// </summary>
        public static void LoadPlugin()
        {
            new GameObject("BepInEx_Manager").AddComponent<EulaFalseSonPlugin>();
            BodyCatalog.availability.MakeAvailable();
        }
    }
}
