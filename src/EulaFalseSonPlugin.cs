/*
 * Adds an extra skin to the game's FalseSonBody character, on both the in-run body prefab and the
 * lobby display prefab. The skin is built from meshes, materials, an icon and bone-bearing prefabs
 * packed in an embedded asset bundle. Awake creates the shared EventSub and passes it to
 * BoneTransformations. Start loads the bundle, queues BodyCatalogInit for when the body catalog is
 * ready, hooks Language.LoadStrings to register the skin's display name, and moves the bundle
 * materials onto the game's HGStandard shader. Once the catalog is ready, one factory method
 * builds the skin twice, each copy is appended to its ModelSkinController and recorded in the
 * two-slot skins array, and that array goes to EventSub.Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;
using RoR2;
using UnityEngine.AddressableAssets;
using RoR2.ContentManagement;
using MonoMod.RuntimeDetour.HookGen;
using MwSkinAdditions;

namespace EulaFalseSon
{
	[BepInPlugin("com.Jallanor.EulaFalseSon", "EulaFalseSon", "1.0.0")]
	public class EulaFalseSonPlugin : BaseUnityPlugin
	{
		/// <summary>
		/// Set in Start, not Awake, so it stays null from Awake until Start runs.
		/// </summary>
		internal static EulaFalseSonPlugin Instance { get; private set; }

		/// <summary>
		/// Yields null while Instance is unset. Every warning path in
		/// AddFalseSonBodyDefEulaFalseSonSkin goes through it, and those paths only run from the
		/// catalog callback that Start registers after storing Instance.
		/// </summary>
		internal static ManualLogSource InstanceLogger => Instance?.Logger;

		/// <summary>
		/// Loaded once in Start and read by every asset lookup below, including the shader swap and
		/// the skin factory.
		/// </summary>
		private static AssetBundle assetBundle;

		/// <summary>
		/// Keeps static references to each bundle material whose shader was replaced.
		/// </summary>
		private static readonly List<Material> materialsWithRoRShader = new List<Material>();

		/// <summary>
		/// Created in Awake. AfterBodyCatalogInit reads it, so Awake must have run before the
		/// catalog callback fires.
		/// </summary>
		private static EventSub eventSub;

		/// <summary>
		/// Slot 0 takes the in-run body skin and slot 1 the lobby display skin. A slot stays null
		/// when its step fails or returns early.
		/// </summary>
		private static SkinDef[] skins = new SkinDef[2];

		private void Start()
		{
			Instance = this;

			var assembly = Assembly.GetExecutingAssembly();

			// The resource name combines the assembly's default namespace with the bundle file
			// name. A name that matches no resource makes GetManifestResourceStream return null.
			using (var assetStream = assembly.GetManifestResourceStream("EulaFalseSon.miyowieulafalseson"))
			{
				assetBundle = AssetBundle.LoadFromStream(assetStream);
			}

			// FindBodyPrefab can only resolve FalseSonBody once the body catalog is available, so
			// skin creation is deferred to this callback.
			BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

			// Detours Language.LoadStrings through LanguageLoadStrings, so the skin's name token
			// is filled in each time a language loads its strings.
			HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));

			ReplaceShaders();
		}

		private static void AfterBodyCatalogInit()
		{
			// Passes the array itself, so eventSub sees both slots exactly as
			// AddFalseSonBodyDefEulaFalseSonSkin left them.
			eventSub.skinDefs = skins;
			eventSub.Init();
		}

		private static void ReplaceShaders()
		{
			// These are the same three material paths that the renderer infos in
			// CreateFalseSonBodyDefEulaFalseSonSkin assign.
			LoadMaterialsWithReplacedShader(
				"RoR2/Base/Shaders/HGStandard.shader",

				"Assets/SkinAssets/EulaFalseSon/matEulaBody.mat",
				"Assets/SkinAssets/EulaFalseSon/matEulaCape.mat",
				"Assets/SkinAssets/EulaFalseSon/matEulaClaymore.mat"
			);
		}

		/// <summary>
		/// Resolves the shader once, then applies it to each listed bundle material in turn.
		/// </summary>
		private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
		{
			// Blocks until Addressables finishes loading the game's shader, so the loop never
			// works with an unfinished handle.
			var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

			foreach (string path in materialPaths)
			{
				var material = assetBundle.LoadAsset<Material>(path);

				// A path missing from the bundle makes LoadAsset return null, so this assignment
				// throws and the remaining paths are not processed.
				material.shader = shader;

				materialsWithRoRShader.Add(material);
			}
		}

		private static void LanguageLoadStrings(Action<Language> orig, Language self)
		{
			// Calling the original first means the token below is added after the language has
			// loaded its own strings.
			orig.Invoke(self);

			// This token matches the nameToken set on the skin in
			// CreateFalseSonBodyDefEulaFalseSonSkin.
			self.SetStringByToken(
				"JALLANOR_SKIN_DEFEULAFALSESON_NAME",
				"Eula"
			);

		}

		private static void BodyCatalogInit()
		{
			// Runs before AfterBodyCatalogInit so the skins slots are filled by the time the array
			// reaches eventSub.
			AddFalseSonBodyDefEulaFalseSonSkin();

			AfterBodyCatalogInit();
		}

		private static void FalseSonBodyDefEulaFalseSonSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
		{
			// Only the in-run body skin is passed to CustomIDRS. The lobby copy is stored without
			// it.
			skins[0] = skinDef;

			CustomIDRS.Init(skinDef);
		}

		/// <summary>
		/// Builds one SkinDef for the given model root and serves both the in-run model and the
		/// lobby display, so every path below is relative to mdl and must exist in both
		/// hierarchies. Each field is assigned inside Helpers.TryCatchThrow under a label. The
		/// number passed to ThrowIfNull or ThrowIfOutOfBounds equals that entry's position in its
		/// array.
		/// </summary>
		private static SkinDef CreateFalseSonBodyDefEulaFalseSonSkin(GameObject mdl, ModelSkinController skinController)
		{
			// Passing true includes inactive children, so renderers on disabled objects can still
			// be matched by name below.
			var renderers = mdl.GetComponentsInChildren<Renderer>(true);

			var lights = mdl.GetComponentsInChildren<Light>(true);

			// Collects the path of every skinned renderer relative to mdl, which is then added to
			// each InsertBones component's rendererPaths.
			var skinnedRendererPaths = new List<string>();

			foreach (var renderer in renderers)
			{
				if (renderer is SkinnedMeshRenderer)
				{
					skinnedRendererPaths.Add(Util.BuildPrefabTransformPath(mdl.transform, renderer.transform));
				}

			}

			var skin = ScriptableObject.CreateInstance<SkinDef>();

			var skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
			// The params object is created separately and attached to the skin. Every replacement
			// array below is set on skinParams, not on skin.
			skin.skinDefParams = skinParams;

			skin.name = "DefEulaFalseSon";
			skin.nameToken = "JALLANOR_SKIN_DEFEULAFALSESON_NAME";

			// The transforms and renderers referenced by the skinParams arrays all lie under this
			// root.
			skin.rootObject = mdl;
			Helpers.TryCatchThrow("Icon", () => { skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\EulaFalseSon\\Icons\\DefEulaFalseSonIcon.png"); });
			Helpers.TryCatchThrow("Unlockable Name", () => { skin.unlockableDef = null; });
			// The new skin builds on the controller's current first skin. An empty skins array is
			// rejected by ThrowIfOutOfBounds.
			Helpers.TryCatchThrow("Base Skins", () => { skin.baseSkins = new[] { Helpers.ThrowIfOutOfBounds(0, "Index 0 is out of bounds of skins array", skinController.skins, 0) }; });

			// Six cloned bundle prefabs are spawned onto bones at the listed local offsets: the
			// stomach, chest, left forearm, head, right forearm and right clavicle additions. Each
			// InsertBones lambda puts the prefab root first in newBones, then walks its children
			// depth-first by index. For ForearmLAdditions that gives nine bones: root, root/0,
			// root/0/0, root/1, root/1/0, root/2, root/2/0, root/3, root/3/0. Entry 5's afterPath
			// runs through ForearmRAdditions, and both path2 values name StomachAdditions, which
			// entries 4 and 0 spawn.
			Helpers.TryCatchThrow("Game Object Activations", () => { skinParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[] { new SkinDefParams.GameObjectActivation() { gameObject = Helpers.ThrowIfNull(0, "There is no renderer at path \"FSArmature/Root/Hips/Spine1/Spine2\"", mdl.transform.Find("FSArmature/Root/Hips/Spine1/Spine2")).gameObject, shouldActivate = false, spawnPrefabOnModelObject = true, localPosition = new Vector3(0f, 0f, 0f), localRotation = new Vector3(0f, 0f, 0f), localScale = new Vector3(1f, 1f, 1f), prefab = Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/EulaFalseSon/Prefabs/StomachAdditions.prefab")) }, new SkinDefParams.GameObjectActivation() { gameObject = Helpers.ThrowIfNull(1, "There is no renderer at path \"FSArmature/Root/Hips/Spine1/Spine2/Spine3\"", mdl.transform.Find("FSArmature/Root/Hips/Spine1/Spine2/Spine3")).gameObject, shouldActivate = false, spawnPrefabOnModelObject = true, localPosition = new Vector3(0.001042158f, 0.05909157f, 0.01170562f), localRotation = new Vector3(-0.0002001566f, 270.0002f, 1.340859f), localScale = new Vector3(0.9999999f, 0.9999999f, 0.9999999f), prefab = Helpers.WithComponent<AddDynamicColliders>(Helpers.WithComponent<InsertBones>(Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/EulaFalseSon/Prefabs/ChestAdditions.prefab")), c => { c.rendererPaths.AddRange(skinnedRendererPaths); c.afterPath = "FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/Cape01/Cape02/Cape03/R_Cape01/R_Cape04"; var first = c.transform; c.newBones.Add(first); c.newBones.Add(Helpers.GetChild(first, 0, out var bone1)); c.newBones.Add(Helpers.GetChild(bone1, 0, out var bone2)); c.newBones.Add(Helpers.GetChild(bone2, 0, out var bone3)); c.newBones.Add(Helpers.GetChild(bone3, 0, out var bone4)); c.newBones.Add(Helpers.GetChild(bone4, 0, out var bone5)); c.newBones.Add(Helpers.GetChild(first, 1, out var bone6)); c.newBones.Add(Helpers.GetChild(bone6, 0, out var bone7)); c.newBones.Add(Helpers.GetChild(bone7, 0, out var bone8)); c.newBones.Add(Helpers.GetChild(bone8, 0, out var bone9)); c.newBones.Add(Helpers.GetChild(bone9, 0, out var bone10)); c.newBones.Add(Helpers.GetChild(bone6, 1, out var bone11)); c.newBones.Add(Helpers.GetChild(bone11, 0, out var bone12)); c.newBones.Add(Helpers.GetChild(bone12, 0, out var bone13)); c.newBones.Add(Helpers.GetChild(bone13, 0, out var bone14)); c.newBones.Add(Helpers.GetChild(first, 2, out var bone15)); c.newBones.Add(Helpers.GetChild(bone15, 0, out var bone16)); c.newBones.Add(Helpers.GetChild(bone16, 0, out var bone17)); c.newBones.Add(Helpers.GetChild(first, 3, out var bone18)); c.newBones.Add(Helpers.GetChild(bone18, 0, out var bone19)); c.newBones.Add(Helpers.GetChild(first, 4, out var bone20)); c.newBones.Add(Helpers.GetChild(bone20, 0, out var bone21)); }), c => { c.pathPairs.Add(new PathPair() { path1 = "+AmiceB R B11", path2 = "FSArmature/Root/Hips/Spine1/Spine2/StomachAdditions" }); }) }, new SkinDefParams.GameObjectActivation() { gameObject = Helpers.ThrowIfNull(2, "There is no renderer at path \"FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/L_Clav/L_Upperarm/L_Forearm\"", mdl.transform.Find("FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/L_Clav/L_Upperarm/L_Forearm")).gameObject, shouldActivate = false, spawnPrefabOnModelObject = true, localPosition = new Vector3(0.01110915f, 0.06368355f, 0.02378401f), localRotation = new Vector3(16.65094f, 204.6968f, 346.7148f), localScale = new Vector3(0.9999999f, 1f, 0.9999999f), prefab = Helpers.WithComponent<InsertBones>(Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/EulaFalseSon/Prefabs/ForearmLAdditions.prefab")), c => { c.rendererPaths.AddRange(skinnedRendererPaths); c.afterPath = "FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/L_Clav/L_Upperarm/L_Forearm/L_Hand/L_Hand_Object/L_Weapon"; var first = c.transform; c.newBones.Add(first); c.newBones.Add(Helpers.GetChild(first, 0, out var bone1)); c.newBones.Add(Helpers.GetChild(bone1, 0, out var bone2)); c.newBones.Add(Helpers.GetChild(first, 1, out var bone3)); c.newBones.Add(Helpers.GetChild(bone3, 0, out var bone4)); c.newBones.Add(Helpers.GetChild(first, 2, out var bone5)); c.newBones.Add(Helpers.GetChild(bone5, 0, out var bone6)); c.newBones.Add(Helpers.GetChild(first, 3, out var bone7)); c.newBones.Add(Helpers.GetChild(bone7, 0, out var bone8)); }) }, new SkinDefParams.GameObjectActivation() { gameObject = Helpers.ThrowIfNull(3, "There is no renderer at path \"FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/Neck/Head\"", mdl.transform.Find("FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/Neck/Head")).gameObject, shouldActivate = false, spawnPrefabOnModelObject = true, localPosition = new Vector3(2.51936e-05f, 0.1097873f, -0.02317066f), localRotation = new Vector3(0.4092193f, 270.576f, 357.3492f), localScale = new Vector3(0.9999999f, 0.9999999f, 1f), prefab = Helpers.WithComponent<InsertBones>(Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/EulaFalseSon/Prefabs/HeadAdditions.prefab")), c => { c.rendererPaths.AddRange(skinnedRendererPaths); c.afterPath = "FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/Neck/Head"; var first = c.transform; c.newBones.Add(first); c.newBones.Add(Helpers.GetChild(first, 0, out var bone1)); c.newBones.Add(Helpers.GetChild(bone1, 0, out var bone2)); c.newBones.Add(Helpers.GetChild(bone2, 0, out var bone3)); c.newBones.Add(Helpers.GetChild(first, 1, out var bone4)); c.newBones.Add(Helpers.GetChild(bone4, 0, out var bone5)); c.newBones.Add(Helpers.GetChild(first, 2, out var bone6)); c.newBones.Add(Helpers.GetChild(bone6, 0, out var bone7)); c.newBones.Add(Helpers.GetChild(first, 3, out var bone8)); c.newBones.Add(Helpers.GetChild(bone8, 0, out var bone9)); c.newBones.Add(Helpers.GetChild(first, 4, out var bone10)); c.newBones.Add(Helpers.GetChild(bone10, 0, out var bone11)); c.newBones.Add(Helpers.GetChild(first, 5, out var bone12)); c.newBones.Add(Helpers.GetChild(bone12, 0, out var bone13)); }) }, new SkinDefParams.GameObjectActivation() { gameObject = Helpers.ThrowIfNull(4, "There is no renderer at path \"FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/R_Clav/R_Upperarm/R_Forearm\"", mdl.transform.Find("FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/R_Clav/R_Upperarm/R_Forearm")).gameObject, shouldActivate = false, spawnPrefabOnModelObject = true, localPosition = new Vector3(0.01107549f, 0.06368698f, -0.02380037f), localRotation = new Vector3(352.7493f, 122.9113f, 353.8036f), localScale = new Vector3(1f, 1f, 1f), prefab = Helpers.WithComponent<InsertBones>(Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/EulaFalseSon/Prefabs/ForearmRAdditions.prefab")), c => { c.rendererPaths.AddRange(skinnedRendererPaths); c.afterPath = "FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/R_Clav/R_Upperarm/R_Forearm/R_Hand/R_Hand_Object"; var first = c.transform; c.newBones.Add(first); c.newBones.Add(Helpers.GetChild(first, 0, out var bone1)); c.newBones.Add(Helpers.GetChild(bone1, 0, out var bone2)); c.newBones.Add(Helpers.GetChild(first, 1, out var bone3)); c.newBones.Add(Helpers.GetChild(bone3, 0, out var bone4)); c.newBones.Add(Helpers.GetChild(first, 2, out var bone5)); c.newBones.Add(Helpers.GetChild(bone5, 0, out var bone6)); c.newBones.Add(Helpers.GetChild(first, 3, out var bone7)); c.newBones.Add(Helpers.GetChild(bone7, 0, out var bone8)); }) }, new SkinDefParams.GameObjectActivation() { gameObject = Helpers.ThrowIfNull(5, "There is no renderer at path \"FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/R_Clav\"", mdl.transform.Find("FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/R_Clav")).gameObject, shouldActivate = false, spawnPrefabOnModelObject = true, localPosition = new Vector3(-0.07160889f, 0.29588f, 0.0394353f), localRotation = new Vector3(15.61729f, 212.5372f, 10.24386f), localScale = new Vector3(0.9999999f, 0.9999999f, 1f), prefab = Helpers.WithComponent<AddDynamicColliders>(Helpers.WithComponent<InsertBones>(Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/EulaFalseSon/Prefabs/ClavRAdditions.prefab")), c => { c.rendererPaths.AddRange(skinnedRendererPaths); c.afterPath = "FSArmature/Root/Hips/Spine1/Spine2/Spine3/SpineEnd/R_Clav/R_Upperarm/R_Forearm/ForearmRAdditions/+Sleeve R F05/+Sleeve R F05.001"; var first = c.transform; c.newBones.Add(first); c.newBones.Add(Helpers.GetChild(first, 0, out var bone1)); c.newBones.Add(Helpers.GetChild(bone1, 0, out var bone2)); c.newBones.Add(Helpers.GetChild(bone2, 0, out var bone3)); c.newBones.Add(Helpers.GetChild(bone3, 0, out var bone4)); c.newBones.Add(Helpers.GetChild(bone4, 0, out var bone5)); c.newBones.Add(Helpers.GetChild(bone4, 1, out var bone6)); c.newBones.Add(Helpers.GetChild(bone6, 0, out var bone7)); c.newBones.Add(Helpers.GetChild(bone1, 1, out var bone8)); c.newBones.Add(Helpers.GetChild(bone8, 0, out var bone9)); c.newBones.Add(Helpers.GetChild(bone9, 0, out var bone10)); c.newBones.Add(Helpers.GetChild(first, 1, out var bone11)); c.newBones.Add(Helpers.GetChild(bone11, 0, out var bone12)); c.newBones.Add(Helpers.GetChild(bone12, 0, out var bone13)); c.newBones.Add(Helpers.GetChild(first, 2, out var bone14)); c.newBones.Add(Helpers.GetChild(bone14, 0, out var bone15)); c.newBones.Add(Helpers.GetChild(first, 3, out var bone16)); c.newBones.Add(Helpers.GetChild(bone16, 0, out var bone17)); c.newBones.Add(Helpers.GetChild(first, 4, out var bone18)); c.newBones.Add(Helpers.GetChild(bone18, 0, out var bone19)); }), c => { c.pathPairs.Add(new PathPair() { path1 = "+AmiceB R B01", path2 = "FSArmature/Root/Hips/Spine1/Spine2/StomachAdditions" }); }) } }; });

			// Finds three renderers by exact name among all of mdl's renderers and gives each a
			// bundle material whose shader ReplaceShaders swapped. FirstOrDefault yields null for
			// a missing name, and ThrowIfNull turns that into an error carrying the entry's index.
			Helpers.TryCatchThrow("Renderer Infos", () => { skinParams.rendererInfos = new CharacterModel.RendererInfo[] { new CharacterModel.RendererInfo() { defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/EulaFalseSon/matEulaBody.mat"), defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On, ignoreOverlays = false, renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"FalseSon_Body\"", renderers.FirstOrDefault(r => r.name == "FalseSon_Body")), hideOnDeath = false, ignoresMaterialOverrides = false }, new CharacterModel.RendererInfo() { defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/EulaFalseSon/matEulaCape.mat"), defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On, ignoreOverlays = false, renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"FalseSon_Cloth\"", renderers.FirstOrDefault(r => r.name == "FalseSon_Cloth")), hideOnDeath = false, ignoresMaterialOverrides = false }, new CharacterModel.RendererInfo() { defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/EulaFalseSon/matEulaClaymore.mat"), defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On, ignoreOverlays = false, renderer = Helpers.ThrowIfNull(2, "There is no renderer with the name \"L_FalseSon_Weapon\"", renderers.FirstOrDefault(r => r.name == "L_FalseSon_Weapon")), hideOnDeath = false, ignoresMaterialOverrides = false } }; });

			// Replaces meshes on the same three renderers in the same order, so indexes 0, 1 and 2
			// mean body, cloth and weapon in both arrays.
			Helpers.TryCatchThrow("MeshReplacements", () => { skinParams.meshReplacements = new SkinDefParams.MeshReplacement[] { new SkinDefParams.MeshReplacement() { mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\EulaFalseSon\\Meshes\\EulaBody.mesh"), renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"FalseSon_Body\"", renderers.FirstOrDefault(r => r.name == "FalseSon_Body")) }, new SkinDefParams.MeshReplacement() { mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\EulaFalseSon\\Meshes\\EulaCape.mesh"), renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"FalseSon_Cloth\"", renderers.FirstOrDefault(r => r.name == "FalseSon_Cloth")) }, new SkinDefParams.MeshReplacement() { mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\EulaFalseSon\\Meshes\\EulaClaymore.mesh"), renderer = Helpers.ThrowIfNull(2, "There is no renderer with the name \"L_FalseSon_Weapon\"", renderers.FirstOrDefault(r => r.name == "L_FalseSon_Weapon")) } }; });

			// This array and the two after it are given empty arrays rather than left unassigned.
			Helpers.TryCatchThrow("Light Infos", () => { skinParams.lightReplacements = Array.Empty<CharacterModel.LightInfo>();  });

			Helpers.TryCatchThrow("Minion Skin Replacements", () => { skinParams.minionSkinReplacements = Array.Empty<SkinDefParams.MinionSkinReplacement>();  });

			Helpers.TryCatchThrow("Projectile Ghost Replacements", () => { skinParams.projectileGhostReplacements = Array.Empty<SkinDefParams.ProjectileGhostReplacement>();  });

			return skin;
		}

		private static void FalseSonBodyDefEulaFalseSonLobbySkinAdded(SkinDef skinDef, GameObject displayPrefab)
		{
			skins[1] = skinDef;
		}

		/// <summary>
		/// Attaches the skin in two try blocks: first to the body prefab's model, then to the
		/// survivor's lobby display model. An exception in either block is logged, and the lobby
		/// block still runs afterwards. The early returns inside the first block, however, exit the
		/// whole method, so a missing ModelLocator or ModelSkinController also skips the lobby
		/// skin.
		/// </summary>
		private static void AddFalseSonBodyDefEulaFalseSonSkin()
		{
			var bodyPrefabName = "FalseSonBody";
			var skinName = "DefEulaFalseSon";
			var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyPrefabName);

			// Unity's bool conversion treats a destroyed object as missing, as well as a null
			// reference.
			if (!bodyPrefab)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyPrefabName}\" doesn't exist");
				return;
			}

			try
			{
				var modelLocator = bodyPrefab.GetComponent<ModelLocator>();

				if (!modelLocator)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabName}\" because it doesn't have \"ModelLocator\" component");
					return;
				}

				// A null modelTransform throws here and is handled by the general catch below, not
				// by the warning path that follows.
				var mdl = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = mdl ? mdl.GetComponent<ModelSkinController>() : null;

				if (!skinController)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabName}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}

				// The skin is built before the array is resized, so an empty skins array is still
				// rejected as out of bounds.
				SkinDef skinDef = CreateFalseSonBodyDefEulaFalseSonSkin(mdl, skinController);

				// Growing the array by one and writing its last slot appends the skin after the
				// existing ones. For example, a controller with 3 skins ends up with the new skin
				// at index 3.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skinDef;

				FalseSonBodyDefEulaFalseSonSkinAdded(skinDef, bodyPrefab);
			}
			catch (FieldException e)
			{
				// When an ElementException is present, the log also records the index of the
				// failing array entry.
				if (e.InnerException is ElementException e2)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabName}\"");
					InstanceLogger.LogWarning($"Field causing issue: {e.Message}, element: {e2.Index}");
					InstanceLogger.LogWarning($"{e2.Message}");
					InstanceLogger.LogError(e.InnerException);
				}
				else
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabName}\"");
					InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
					InstanceLogger.LogError(e.InnerException);
				}
			}
			catch (Exception e)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabName}\"");
				InstanceLogger.LogError(e);
			}

			try
			{
				// Matches by reference, so only a SurvivorDef whose bodyPrefab is this exact
				// FalseSonBody object is found.
				var survivorDef = ContentManager.survivorDefs.FirstOrDefault(d => d.bodyPrefab == bodyPrefab);

				if (!survivorDef)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabName}\" because SurvivorDef doesn't exist");
					return;
				}

				var displayPrefab = survivorDef.displayPrefab;
				// The controller may sit on a child of the display prefab. Its own GameObject, not
				// displayPrefab, becomes the skin's root and the base for every path.
				var skinController = displayPrefab.GetComponentInChildren<ModelSkinController>();

				if (!skinController)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabName}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}

				SkinDef skinDef = CreateFalseSonBodyDefEulaFalseSonSkin(skinController.gameObject, skinController);

				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skinDef;

				// Reached only when the lobby skin was built and appended without an exception.
				FalseSonBodyDefEulaFalseSonLobbySkinAdded(skinDef, displayPrefab);
			}
			catch (FieldException e)
			{
				if (e.InnerException is ElementException e2)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabName}\"");
					InstanceLogger.LogWarning($"Field causing issue: {e.Message}, element: {e2.Index}");
					InstanceLogger.LogWarning($"{e2.Message}");
					InstanceLogger.LogError(e.InnerException);
				}
				else
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabName}\"");
					InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
					InstanceLogger.LogError(e.InnerException);
				}
			}
			catch (Exception e)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabName}\"");
				InstanceLogger.LogError(e);
			}
		}

		/// <summary>
		/// Unity calls Awake before Start, so eventSub exists and is registered with
		/// BoneTransformations before the catalog callback set up in Start can use it.
		/// </summary>
		private void Awake()
		{
			eventSub = new EventSub();
			BoneTransformations.Init(eventSub);
		}
	}
}
