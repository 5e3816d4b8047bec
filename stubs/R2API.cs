// Stand-in for R2API's skin item display overrides (R2API, and R2API.Skins that BoneTransformations.cs
// imports and does not use), which no registry serves: it keeps each
// display rule group for its skin and item, where the game would show it in place of the item's own.
using System.Collections.Generic;
using RoR2;

namespace R2API
{
    public static class SkinIDRS
    {
        private static readonly Dictionary<SkinDef, List<(ItemDef item, DisplayRuleGroup group)>> overrides = new Dictionary<SkinDef, List<(ItemDef, DisplayRuleGroup)>>();

        /// <summary>
        /// A second call for the same skin and item adds another group for it.
        /// </summary>
        public static void AddGroupOverride(SkinDef skinDef, ItemDef itemDef, DisplayRuleGroup group)
        {
            if (!overrides.TryGetValue(skinDef, out var list))
            {
                overrides[skinDef] = list = new List<(ItemDef, DisplayRuleGroup)>();
            }
            list.Add((itemDef, group));
        }

        /// <summary>
        /// The host's read of a skin's overrides, in the order they were added.
        /// </summary>
        public static IReadOnlyList<(ItemDef item, DisplayRuleGroup group)> GetGroupOverrides(SkinDef skinDef) =>
            overrides.TryGetValue(skinDef, out var list) ? list : new List<(ItemDef, DisplayRuleGroup)>();
    }
}

namespace R2API.Skins
{
    public static class SkinsModule { }
}
