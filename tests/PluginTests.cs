/*
 * xUnit tests of the plug-in against the world the example builds. Game makes a fresh world
 * through Host.CreateGame, and World also loads the plug-in into it. JobTests share one World
 * fixture, so each test that wears skin 1 wears skin 0 again to leave the shared model as it was.
 * ErrorPathTests get a new Game for every test, spoil one part of it, load the plug-in with the
 * console captured, and check the logged message and the skins left. Every class sits in the
 * "World" collection, which xUnit never runs in parallel, because the worlds share static state.
 */
using System;
using System.IO;
using System.Linq;
using EulaFalseSon.Example;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;
using static RoR2BepInExPack.GameAssetPathsBetter;

namespace EulaFalseSon.Tests
{
    /// <summary>
    /// The plug-in and the stand-ins keep state in statics, so every test runs in this one collection.
    /// </summary>
    [CollectionDefinition("World")]
    public class WorldCollection { }

    /// <summary>
    /// The world the example builds, before the plug-in is loaded.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// Each Game calls Host.CreateGame itself, so every instance gets its own world.
        /// </summary>
        public readonly SurvivorDef SurvivorDef = Host.CreateGame();

        /// <summary>
        /// Each of these properties looks its object up again on every access.
        /// </summary>
        public GameObject Model => SurvivorDef.bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;

        public ModelSkinController Body => Model.GetComponent<ModelSkinController>();

        public ModelSkinController Display => SurvivorDef.displayPrefab.GetComponentInChildren<ModelSkinController>();
    }

    /// <summary>
    /// The example's world with the plug-in loaded into it, as the example joins them.
    /// </summary>
    public class World : Game
    {
        /// <summary>
        /// The plug-in is loaded on top of the world that the base constructor has just built.
        /// </summary>
        public World() => Host.LoadPlugin();
    }

    [Collection("World")]
    public class JobTests : IClassFixture<World>
    {
        private readonly World world;

        /// <summary>
        /// xUnit builds the World once for all tests of this class and passes it to each test
        /// instance.
        /// </summary>
        public JobTests(World world) => this.world = world;

        [Fact]
        public void StartAddsTheSkinToBothControllers()
        {
            foreach (var controller in new[] { world.Body, world.Display })
            {
                Assert.Equal(2, controller.skins.Length);
                var skin = controller.skins[1];
                Assert.Equal("DefEulaFalseSon", skin.name);
                // Assert.Single returns the only element, so this checks that baseSkins holds
                // exactly skin 0.
                Assert.Same(controller.skins[0], Assert.Single(skin.baseSkins));
                var skinParams = skin.skinDefParams;
                // The pairs must match in this order, by renderer name and material name.
                Assert.Equal(new[] { ("FalseSon_Body", "matEulaBody"), ("FalseSon_Cloth", "matEulaCape"), ("L_FalseSon_Weapon", "matEulaClaymore") }, skinParams.rendererInfos.Select(i => (i.renderer.name, i.defaultMaterial.name)));
                Assert.All(skinParams.rendererInfos, i => Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", i.defaultMaterial.shader.name));
                Assert.Equal(new[] { ("FalseSon_Body", "EulaBody"), ("FalseSon_Cloth", "EulaCape"), ("L_FalseSon_Weapon", "EulaClaymore") }, skinParams.meshReplacements.Select(m => (m.renderer.name, m.mesh.name)));
                Assert.Empty(skinParams.lightReplacements);
                Assert.Empty(skinParams.minionSkinReplacements);
                Assert.Empty(skinParams.projectileGhostReplacements);
            }
        }

        [Fact]
        public void LanguageNamesTheSkinEula()
        {
            var language = new Language();
            language.LoadStrings();
            Assert.Equal("Eula", language.GetLocalizedStringByToken(world.Body.skins[1].nameToken));
        }

        [Fact]
        public void FourItemDisplaysAreOverridden()
        {
            var overrides = SkinIDRS.GetGroupOverrides(world.Body.skins[1]);
            Assert.Equal(new[] { RoR2_Base_CritGlasses.CritGlasses_asset, RoR2_DLC1_CritGlassesVoid.CritGlassesVoid_asset, RoR2_Base_Hoof.Hoof_asset, RoR2_DLC1_LunarSun.LunarSun_asset }, overrides.Select(o => o.item.name));
            Assert.Equal(LimbFlags.RightCalf, overrides[2].group.rules[1].limbMask);
            Assert.Equal(LimbFlags.Head, overrides[3].group.rules[2].limbMask);
        }

        [Fact]
        public void WearingTheSkinInsertsEachPrefabsBonesAfterItsAfterPath()
        {
            var renderers = world.Model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // Keeps each renderer's bones array as it is now, so the arrays after skin 0 can be
            // compared element by element.
            var before = renderers.Select(r => r.bones).ToArray();

            world.Body.ApplySkin(1);
            var insertBones = world.Model.GetComponentsInChildren<InsertBones>(true);
            Assert.Equal(5, insertBones.Length);
            foreach (var insert in insertBones)
            {
                // An addition's own transform is always the first of its new bones.
                Assert.Same(insert.transform, insert.newBones[0]);
                foreach (var renderer in renderers)
                {
                    var index = Array.IndexOf(renderer.bones, world.Model.transform.Find(insert.afterPath));
                    // For example, if the afterPath bone sits at index 10 and three bones were
                    // added, bones 11 to 13 must be exactly newBones.
                    Assert.Equal(insert.newBones, renderer.bones.Skip(index + 1).Take(insert.newBones.Count));
                }
            }
            var forearmR = insertBones.Single(i => i.name == "ForearmRAdditions");
            // ClavRAdditions is placed after the last bone of ForearmRAdditions, so one insertion
            // chains onto another.
            Assert.Same(forearmR.newBones.Last(), world.Model.transform.Find(insertBones.Single(i => i.name == "ClavRAdditions").afterPath));

            world.Body.ApplySkin(0);
            Assert.Equal(before, renderers.Select(r => r.bones));
        }

        [Fact]
        public void BothDynamicBonesHoldTheStomachCollider()
        {
            world.Body.ApplySkin(1);
            // The collider is fetched while the skin is worn; Assert.Same still compares
            // references after skin 0 destroys it.
            var collider = world.Model.transform.Find("FSArmature/Root/Hips/Spine1/Spine2/StomachAdditions").GetComponent<DynamicBoneCollider>();
            var dynamicBones = world.Model.GetComponentsInChildren<DynamicBone>(true);
            world.Body.ApplySkin(0);

            // Sorting ordinally makes the check independent of the order in which the hierarchy is
            // walked.
            Assert.Equal(new[] { "+AmiceB R B01", "+AmiceB R B11" }, dynamicBones.Select(b => b.name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(dynamicBones, b => Assert.Same(collider, Assert.Single(b.m_Colliders)));
        }

        [Fact]
        public void WearingTheSkinReshapesTheSkeleton()
        {
            var model = world.Model.transform;
            // These Transforms are found before wearing, so the same objects are checked both
            // while worn and after.
            Transform clav = model.Find(Host.SpineEnd + "L_Clav"), shin = model.Find("FSArmature/Root/Hips/R_Thigh/R_Shin"), root = model.Find("FSArmature/Root");

            world.Body.ApplySkin(1);
            Assert.Equal((Vector3.one * 0.78f, new Vector3(0f, -0.3f, 0f)), (clav.localScale, clav.localPosition));
            Assert.Equal((new Vector3(1f, 1.5f, 1f), Vector3.zero), (shin.localScale, shin.localPosition));
            Assert.Equal((Vector3.one * 0.7f, new Vector3(0f, 0.3f, 0f)), (root.localScale, root.localPosition));

            world.Body.ApplySkin(0);
            Assert.All(new[] { clav, shin, root }, bone => Assert.Equal((Vector3.one, Vector3.zero), (bone.localScale, bone.localPosition)));
        }

        [Fact]
        public void ReshapingNeverStacksAndReachesTheLobbyModel()
        {
            var clav = world.Model.transform.Find(Host.SpineEnd + "L_Clav");
            var displayClav = world.Display.transform.Find(Host.SpineEnd + "L_Clav");

            world.Body.ApplySkin(1);
            // Applying skin 1 twice must give 0.78 again, not 0.78 × 0.78 = 0.6084.
            world.Body.ApplySkin(1);
            // The lobby model is reshaped on its own controller and must reach the same scale.
            world.Display.ApplySkin(1);
            var scales = (clav.localScale, displayClav.localScale);
            world.Body.ApplySkin(0);
            world.Display.ApplySkin(0);

            Assert.Equal((Vector3.one * 0.78f, Vector3.one * 0.78f), scales);
            Assert.Equal((Vector3.one, Vector3.one), (clav.localScale, displayClav.localScale));
        }
    }

    /// <summary>
    /// Each builds another world with the example's code, which replaces what the host set before,
    /// spoils it, and loads the plug-in into it.
    /// </summary>
    [Collection("World")]
    public class ErrorPathTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test spoils a fresh world.
        /// </summary>
        private readonly Game game = new Game();

        /// <summary>
        /// Runs Host.LoadPlugin with Console.Out redirected and returns what was written; the
        /// finally block restores the console even when loading throws.
        /// </summary>
        private static string LoadPlugin()
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Host.LoadPlugin();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        [Fact]
        public void NoFalseSonBodyWarnsAndAddsNothing()
        {
            // With no body prefabs, FindBodyPrefab returns null for "FalseSonBody".
            BodyCatalog.SetBodyPrefabs(Array.Empty<GameObject>());

            Assert.Contains("[Warning:EulaFalseSon] Failed to add \"DefEulaFalseSon\" skin because \"FalseSonBody\" doesn't exist", LoadPlugin());
            Assert.Single(game.Body.skins);
            Assert.Single(game.Display.skins);
        }

        [Fact]
        public void ModelWithoutClothNamesRendererInfosAndStillAddsTheLobbySkin()
        {
            // Destroy detaches the object at once, so Find no longer reaches "FalseSon_Cloth".
            UnityEngine.Object.Destroy(game.Body.transform.Find("FalseSon_Cloth").gameObject);

            var log = LoadPlugin();
            Assert.Contains("Field causing issue: Renderer Infos, element: 1", log);
            Assert.Contains("There is no renderer with the name \"FalseSon_Cloth\"", log);
            // The body skin is rejected, yet the lobby controller still receives the skin.
            Assert.Single(game.Body.skins);
            Assert.Equal("DefEulaFalseSon", game.Display.skins[1].name);
        }

        [Fact]
        public void ControllerWithNoSkinsNamesBaseSkins()
        {
            // With no skins, base skin index 0 falls outside the array.
            game.Body.skins = Array.Empty<SkinDef>();

            var log = LoadPlugin();
            Assert.Contains("Field causing issue: Base Skins, element: 0", log);
            Assert.Contains("Index 0 is out of bounds of skins array", log);
            Assert.Empty(game.Body.skins);
        }
    }
}
