/*
 * Lets a player pay at the bullet upgrade counter to raise the stick of dynamite they hold through
 * configurable tiers, each of which enlarges its explosion. Awake builds the tier table and then
 * applies every Harmony patch, and the patches read that table. A stick's tier lives in its synced
 * random weight. The client-side counter patches show the offer and send it through the buy bait
 * RPC. The server-side patch checks the request, charges the money and writes the weight. The
 * explosion, save, load, name, update and inventory patches then read the weight back to scale
 * blasts, keep the tier across restarts, prefix the name and recolor the stick.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace DynamiteUpgrades
{
    // Each upgrade multiplies the explosion's numbers. Every multiplier is a ConfigEntry,
    // so everything can be retuned without rebuilding the mod.
    [BepInPlugin(Guid, "Dynamite Upgrades", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves both as the BepInEx plugin id and as the Harmony instance id used by PatchAll.
        /// </summary>
        public const string Guid = "ralderel.dynamiteupgrades";
        internal static ManualLogSource Log;
        /// <summary>
        /// Indexed by tier level. Index 0 is Tier.Normal, whose config entries are null, and the
        /// shown callers only read entries for tiers 1 and up.
        /// </summary>
        internal static Tier[] Tiers;
        /// <summary>
        /// With the four entries built in Awake this is 3. It is only valid after Awake has
        /// assigned Tiers.
        /// </summary>
        internal static int MaxTier => Tiers.Length - 1;

        private void Awake()
        {
            Log = Logger;
            // Assigned before PatchAll so any patched method that reads Plugin.Tiers finds it.
            // Array order sets the tier number: Strong 1, Super 2, Mega 3.
            Tiers = new Tier[] {
                Tier.Normal,
                new Tier(Config, "Strong", 3, 30, 1.6f, 1.3f, 1.3f, 1.5f, 1.3f, new Color(1f, 0.55f, 0f)),
                new Tier(Config, "Super", 4, 50, 3f, 1.75f, 1.8f, 2.5f, 1.8f, new Color(0.2f, 0.45f, 1f)),
                new Tier(Config, "Mega", 5, 80, 5f, 2.2f, 2.4f, 4f, 2.4f, new Color(0.7f, 0.2f, 1f)),
            };
            // Applies every class in this assembly that carries a HarmonyPatch attribute.
            new Harmony(Guid).PatchAll();
            Log.LogInfo("Dynamite Upgrades loaded");
        }
    }

    // 0 = normal dynamite.
    internal class Tier
    {
        public string Name = "";
        public ConfigEntry<int> Island;
        public ConfigEntry<int> Cost;
        public ConfigEntry<float> Damage;
        public ConfigEntry<float> Radius;
        public ConfigEntry<float> Force;
        public ConfigEntry<float> Fish;
        public ConfigEntry<float> Shake;
        public ConfigEntry<Color> Color;
        /// <summary>
        /// The entry for tier 0. The private constructor leaves all its config entries null.
        /// </summary>
        public static readonly Tier Normal = new Tier();
        private Tier() { }
        public Tier(ConfigFile cfg, string name, int island, int cost, float damage, float radius,
            float force, float fish, float shake, Color color)
        {
            Name = name;
            // Gives each tier its own config section, such as "Strong Dynamite". Bind returns the
            // value already stored in the config file, or the default passed here when the file
            // has none.
            string sec = name + " Dynamite";
            Island = cfg.Bind(sec, "AvailableFromIsland", island,
                "First island (1-5) whose shop counter offers this upgrade, like the gun upgrades");
            Cost = cfg.Bind(sec, "Cost", cost,
                "Price of this upgrade at the bullet upgrade counter (a stick of dynamite costs $25)");
            Damage = cfg.Bind(sec, "DamageMultiplier", damage, "Explosion damage multiplier");
            Radius = cfg.Bind(sec, "RadiusMultiplier", radius, "Damage and push radius multiplier");
            Force = cfg.Bind(sec, "ForceMultiplier", force, "How hard items, players and boats get thrown");
            Fish = cfg.Bind(sec, "FishMultiplier", fish,
                "How many fish an underwater blast brings up");
            Shake = cfg.Bind(sec, "ScreenShakeMultiplier", shake, "Screen shake multiplier (cosmetic)");
            Color = cfg.Bind(sec, "Color", color,
                "Color of the stick. Its hue replaces the red of normal dynamite; white and grey parts stay as they are");
        }
    }

    // A stick of dynamite's synced random weight carries its upgrade level,
    // in steps of 0.0001 above 1.
    internal static class DynamiteTier
    {
        /// <summary>
        /// Tier n is stored as 1 + n * Step, so Strong is 1.0001 and Mega is 1.0003.
        /// </summary>
        const float Step = 0.0001f;

        /// <summary>
        /// A missing or destroyed item reads as tier 0.
        /// </summary>
        public static int Get(Item item) => item ? Decode(item._syncedRandomWeight.Value) : 0;
        public static int Decode(float w)
        {
            // Rounds back to the nearest step. For example, 1.0002 gives level 2, while 1.37 gives
            // level 3700 and 0.9 gives a negative level.
            var level = Mathf.RoundToInt((w - 1f) / Step);
            // A level counts only if it lies in 1..MaxTier and the weight sits within a quarter
            // step of that level's exact value. Everything else, including the 3700 above, decodes
            // as 0.
            return level > 0 && level <= Plugin.MaxTier && Mathf.Abs(w - (1f + level * Step)) <= 0.000025f ? level : 0;
        }
        /// <summary>
        /// Adds 1 so the value compares against AvailableFromIsland, whose description counts
        /// islands from 1. It is 0 with no island manager, so every tier configured for island 1 or
        /// later stays locked.
        /// </summary>
        public static int CurrentIsland => OnlineIslandManager.Instance ? OnlineIslandManager.CurIsland + 1 : 0;
        /// <summary>
        /// With the defaults, Super needs island 4: standing on CurIsland 2 gives 3, so Super is
        /// locked.
        /// </summary>
        public static bool IsUnlocked(int tier) => CurrentIsland >= Plugin.Tiers[tier].Island.Value;
        public static float Encode(int tier) => 1f + tier * Step;
        /// <summary>
        /// The callers are the server buy patch and the load patch.
        /// </summary>
        public static void ServerSet(Item item, int tier) { item._syncedRandomWeight.Value = Encode(tier); }
        public static (int cost, Currency currency) CostFor(Item item, int tier)
        {
            // Negative configured costs clamp to 0. The currency comes from the item itself.
            return (Mathf.Max(0, Plugin.Tiers[tier].Cost.Value), item._currency);
        }

        /// <summary>
        /// Only accepts an item whose synced holder is this player and which is an Explosive. Any
        /// other held item returns false with dynamite null.
        /// </summary>
        public static bool TryGetHeld(Player player, out Explosive dynamite)
        {
            dynamite = null;
            if (!player) return false;
            var held = player.Holding ? player.Holding.HeldItem : null;
            if (!held || held.SyncedHolder != player) return false;
            dynamite = held as Explosive;
            // Unity's implicit bool turns a failed cast into false.
            return dynamite;
        }

        /// <summary>
        /// Scans every Explosive in the scene, rather than reading the player's Holding component,
        /// and returns the first one whose synced holder matches. Returns null if none matches.
        /// </summary>
        public static Explosive FindHeldOnServer(Player player)
        {
            foreach (var e in UnityEngine.Object.FindObjectsByType<Explosive>())
                if (e.SyncedHolder == player) return e;
            return null;
        }
    }

    // Scaled explosions are copies of the originals with bigger numbers, remembered so
    // they are never scaled twice.
    internal static class Scaling
    {
        /// <summary>
        /// MemberwiseClone is protected on object, so it is called through reflection. The copy is
        /// shallow: reference-type fields stay shared with the source.
        /// </summary>
        static readonly MethodInfo Clone =
            AccessTools.Method(typeof(object), "MemberwiseClone");
        /// <summary>
        /// Keyed by reference and held weakly, so registered copies can still be collected. It only
        /// marks membership and holds no value.
        /// </summary>
        static readonly ConditionalWeakTable<ExplosionInfo, object> Scaled =
            new ConditionalWeakTable<ExplosionInfo, object>();
        /// <summary>
        /// Callers use this to skip an info that is already a scaled copy, so a copy never gets
        /// multiplied again.
        /// </summary>
        public static bool IsScaled(ExplosionInfo info) => Scaled.TryGetValue(info, out _);
        public static ExplosionInfo Scale(ExplosionInfo src, int tier)
        {
            var t = Plugin.Tiers[tier];
            var info = (ExplosionInfo)Clone.Invoke(src, null);
            // Damage is an int, so it is rounded. For example, 40 at Strong's x1.6 becomes 64.
            info._damage = Mathf.RoundToInt(info._damage * t.Damage.Value);
            // The radius multiplier widens both the damage radius and the force radius.
            info.damageRadius *= t.Radius.Value;
            info._forceRadius *= t.Radius.Value;
            info._itemForce *= t.Force.Value;
            info._boatForce *= t.Force.Value;
            info._playerForce *= t.Force.Value;
            // Fish counts are rounded separately: a range of 1 to 3 with x2.5 becomes 2 to 8,
            // since 2.5 rounds to 2 and 7.5 to 8.
            info._underwaterFishMinMax = new Vector2Int(
                Mathf.RoundToInt(info._underwaterFishMinMax.x * t.Fish.Value),
                Mathf.RoundToInt(info._underwaterFishMinMax.y * t.Fish.Value));
            info._screenShakeAmount *= t.Shake.Value;
            // Registered only after all fields are set, so IsScaled recognizes the copy from here
            // on.
            Scaled.Add(info, null);
            return info;
        }
    }

    // The server blast. An upgraded stick's explosion is swapped for a scaled copy, and
    // whether the copy has exploded is written back onto the original afterwards.
    [HarmonyPatch(typeof(ExplosionManager), nameof(ExplosionManager.ServerExplode))]
    internal static class ServerExplodePatch
    {
        /// <summary>
        /// Harmony passes __state from Prefix to Postfix. Non-Explosive items, null infos, copies
        /// that are already scaled and tier-0 sticks pass through with __state left null.
        /// </summary>
        static void Prefix(Item item, ref ExplosionInfo info, out ExplosionInfo __state)
        {
            __state = null;
            if (!(item is Explosive) || info == null || Scaling.IsScaled(info)) return;
            var tier = DynamiteTier.Get(item);
            if (tier == 0) return;
            __state = info;
            // Assigning through ref makes ServerExplode run with the scaled copy instead of the
            // caller's object.
            info = Scaling.Scale(info, tier);
        }
        static void Postfix(ref ExplosionInfo info, ExplosionInfo __state)
        {
            // The caller still holds the original, so without this the original would keep its old
            // HasExploded value.
            if (__state != null && info != null) __state.HasExploded = info.HasExploded;
        }
    }

    // The item of the observer explode RPC is remembered while it runs, for ExplodeEffectsPatch.
    [HarmonyPatch]
    internal static class ObserverExplodePatch
    {
        /// <summary>
        /// Set only while the observer RPC body runs. Outside it, DynamiteTier.Get(null) yields 0,
        /// so ExplodeEffects from other callers stays unscaled.
        /// </summary>
        internal static Item Current;
        /// <summary>
        /// Finds the RPC body by name prefix. If no method matches, First throws and this patch
        /// cannot be applied.
        /// </summary>
        static MethodBase TargetMethod() => AccessTools.GetDeclaredMethods(typeof(ExplosionManager))
            .First(m => m.Name.StartsWith("RpcLogic___ObserverExplode"));
        /// <summary>
        /// __0 binds the RPC's first parameter by position.
        /// </summary>
        static void Prefix(Item __0) { Current = __0; }
        /// <summary>
        /// A Harmony finalizer runs even when the method throws, so Current is cleared in every
        /// case.
        /// </summary>
        static void Finalizer() { Current = null; }
    }

    [HarmonyPatch(typeof(ExplosionManager), nameof(ExplosionManager.ExplodeEffects))]
    internal static class ExplodeEffectsPatch
    {
        static void Prefix(ref ExplosionInfo info)
        {
            var tier = DynamiteTier.Get(ObserverExplodePatch.Current);
            // Scales the effects-side info so the cosmetic numbers, such as screen shake, follow
            // the tier. Copies already scaled are passed through unchanged.
            if (tier > 0 && info != null && !Scaling.IsScaled(info)) info = Scaling.Scale(info, tier);
        }
    }

    // The base Purchasable.Hover and Interactable.Interact, reachable from the counter
    // patches without the bullet counter's own overrides.
    [HarmonyPatch]
    internal static class BaseCalls
    {
        /// <summary>
        /// A reverse patch fills each empty stub with the original method body. Calling it runs
        /// Purchasable.Hover itself instead of dispatching to the patched BulletPurchasable
        /// override, which would re-enter this prefix.
        /// </summary>
        [HarmonyReversePatch, HarmonyPatch(typeof(Purchasable), nameof(Purchasable.Hover))]
        public static void PurchasableHover(Purchasable instance) { }
        [HarmonyReversePatch, HarmonyPatch(typeof(Interactable), nameof(Interactable.Interact))]
        public static void InteractableInteract(Interactable instance, Player player) { }
    }

    // Swaps the bullet counter's hover panel for the held stick's next upgrade. Arrow
    // counters and other held items keep the stock panel.
    [HarmonyPatch(typeof(BulletPurchasable), nameof(BulletPurchasable.Hover))]
    internal static class CounterHoverPatch
    {
        /// <summary>
        /// Returning true lets the stock Hover run; returning false skips it.
        /// </summary>
        static bool Prefix(BulletPurchasable __instance)
        {
            if (__instance._forArrows || !DynamiteTier.TryGetHeld(Player.LocalPlayer, out var dynamite))
                return true;
            int tier = DynamiteTier.Get(dynamite);
            string locked = "";
            string locCost = "";
            __instance._upgrade = "Upgrade Dynamite";
            // There are three cases. The next tier can be locked by island, it can be buyable, or
            // the stick can be at MaxTier. For example, a Strong stick on island 3 with default
            // settings lands in the locked branch.
            if (tier < Plugin.MaxTier && !DynamiteTier.IsUnlocked(tier + 1))
            {
                __instance._customCanBuy = false;
                locked = "(Max for this island)";
                __instance._fullDescription = "Max for this island";
            }
            else if (tier < Plugin.MaxTier)
            {
                var next = Plugin.Tiers[tier + 1];
                var (cost, currency) = DynamiteTier.CostFor(dynamite, tier + 1);
                __instance._customCost = cost;
                __instance._customCurrency = currency;
                __instance._customCanBuy = true;
                // Produces text such as "\n$30" for Strong under the default cost.
                locCost = $"\n{(currency == Currency.Euro ? '€' : '$')}{cost}";
                // From tier 0 with defaults this reads "Dynamite -> Strong Dynamite", then "Damage
                // x1.6   Radius x1.3", then "Fish from underwater blasts x1.5".
                __instance._fullDescription =
                    (tier == 0 ? "Dynamite" : Plugin.Tiers[tier].Name + " Dynamite") + " -> " + next.Name + " Dynamite\n" +
                    $"Damage x{next.Damage.Value:0.##}   Radius x{next.Radius.Value:0.##}\n" +
                    $"Fish from underwater blasts x{next.Fish.Value:0.##}";
            }
            else
            {
                __instance._customCanBuy = false;
                locked = "(Max power)";
                __instance._fullDescription = "This dynamite can't get any stronger.";
            }
            // A free counter shows neither the locked note nor the price.
            var hoverString = __instance._isFree
                ? __instance._upgrade + "\n" + SpriteManager.GetPickUpInput()
                : __instance._upgrade + " " + locked + locCost + "\n" + SpriteManager.GetPickUpInput();
            // The cached text and _isHovering are only touched when the text differs from what the
            // counter already holds.
            if (hoverString != __instance._hoverString)
            {
                __instance._isHovering = false;
                __instance._hoverString = hoverString;
            }
            // Runs the base hover with the custom cost, currency, description and text set above.
            BaseCalls.PurchasableHover(__instance);
            return false;
        }
    }

    [HarmonyPatch(typeof(BulletPurchasable), nameof(BulletPurchasable.Interact))]
    internal static class CounterInteractPatch
    {
        /// <summary>
        /// Passed through BuyBait as the item code so the server-side patch can tell upgrade
        /// requests from ordinary bait purchases.
        /// </summary>
        internal const byte UpgradeDynamiteCode = 215;
        static bool Prefix(BulletPurchasable __instance, Player player)
        {
            if (__instance._forArrows || !DynamiteTier.TryGetHeld(player, out var dynamite))
                return true;
            // Without a Server instance the interaction is swallowed instead of falling back to
            // buying bullets.
            if (!Server.Instance) return false;
            BaseCalls.InteractableInteract(__instance, player);
            int tier = DynamiteTier.Get(dynamite);
            // The same island and max checks as the hover panel, answered with the counter's
            // can't-buy effects.
            if (tier >= Plugin.MaxTier || !DynamiteTier.IsUnlocked(tier + 1)) { __instance.CantBuyEffects(); return false; }
            var (cost, currency) = DynamiteTier.CostFor(dynamite, tier + 1);
            // Checked here only to give immediate feedback; the server repeats every check.
            if (!MoneyManager.CanAfford(cost, currency)) { __instance.CantBuyEffects(); return false; }
            // The server-side patch recomputes the cost itself and does not read the value sent
            // here.
            Server.Instance.BuyBait(player, UpgradeDynamiteCode, cost);
            return false;
        }
    }

    // The upgrade rides the buy bait RPC with its own code: the server re-checks the held
    // stick, the island and the money, takes the money and sets the stick's tier.
    [HarmonyPatch]
    internal static class ServerBuyBaitPatch
    {
        /// <summary>
        /// Located by name prefix like the observer RPC; First throws if nothing matches.
        /// </summary>
        static MethodBase TargetMethod() => AccessTools.GetDeclaredMethods(typeof(Server))
            .First(m => m.Name.StartsWith("RpcLogic___BuyBait"));

        /// <summary>
        /// __1 is the item code. Any code other than the upgrade code returns true, so ordinary
        /// bait purchases proceed.
        /// </summary>
        static bool Prefix(Player __0, byte __1)
        {
            if (__1 != CounterInteractPatch.UpgradeDynamiteCode) return true;
            var player = __0;
            // Returning false drops the request without running the stock bait purchase.
            if (!player || player.IsDeinitializing) return false;
            // The stick is looked up from server state, not taken from the client's request.
            var dynamite = DynamiteTier.FindHeldOnServer(player);
            if (!dynamite) return false;
            int tier = DynamiteTier.Get(dynamite);
            // Repeats the client's checks against the server's own state.
            if (tier >= Plugin.MaxTier || !DynamiteTier.IsUnlocked(tier + 1)) return false;
            var (cost, currency) = DynamiteTier.CostFor(dynamite, tier + 1);
            if (!MoneyManager.CanAfford(cost, currency)) return false;
            // Money is taken before the tier is raised; both happen only after every check has
            // passed.
            MoneyManager.RemoveMoney(cost, player, currency);
            DynamiteTier.ServerSet(dynamite, tier + 1);
            Plugin.Log.LogInfo($"{player.SteamName} upgraded dynamite to {Plugin.Tiers[tier + 1].Name} for {cost}");
            return false;
        }
    }

    // The tier also goes into the saved item's weight, so an upgraded stick keeps it
    // after a restart.
    [HarmonyPatch(typeof(SaveManager), nameof(SaveManager.ItemToSavedItem))]
    internal static class SaveTierPatch
    {
        static void Postfix(Item item, SavedItem __result)
        {
            // Only sticks with a tier above 0 get their saved weight overwritten. Normal sticks
            // keep the stock saved value.
            if (__result == null || !(item is Explosive)) return;
            int tier = DynamiteTier.Get(item);
            if (tier > 0) __result.Weight = DynamiteTier.Encode(tier);
        }
    }

    [HarmonyPatch(typeof(Item), nameof(Item.LoadFromSave))]
    internal static class LoadTierPatch
    {
        static void Postfix(Item __instance, SavedItem savedItem)
        {
            if (savedItem == null || !(__instance is Explosive)) return;
            // Weights that are not on the tier grid decode to 0 and leave the loaded stick
            // untouched.
            int tier = DynamiteTier.Decode(savedItem.Weight);
            if (tier > 0) DynamiteTier.ServerSet(__instance, tier);
        }
    }

    // An upgraded stick shows its tier in front of its name.
    [HarmonyPatch(typeof(Item), nameof(Item.GetName))]
    internal static class ItemNamePatch
    {
        static void Postfix(Item __instance, ref string __result)
        {
            if (!(__instance is Explosive)) return;
            int tier = DynamiteTier.Get(__instance);
            // An item named X at tier 2 becomes "Super X".
            if (tier > 0) __result = Plugin.Tiers[tier].Name + " " + __result;
        }
    }

    // Recolors the stick's textures: every saturated pixel takes the hue of the tier's
    // color, while white and grey parts stay. Tinted copies are cached per texture and
    // tier, and each material's original textures are kept to restore normal dynamite.
    internal static class Recolor
    {
        /// <summary>
        /// Keyed by source texture and tier and never pruned, so each texture is tinted at most
        /// once per tier while its cached copy survives.
        /// </summary>
        static readonly Dictionary<(Texture, int), Texture2D> Cache =
            new Dictionary<(Texture, int), Texture2D>();
        /// <summary>
        /// Holds each material's untinted textures, which tier 0 writes back.
        /// </summary>
        static readonly ConditionalWeakTable<Material,
            Dictionary<string, Texture>> Originals =
            new ConditionalWeakTable<Material,
                Dictionary<string, Texture>>();
        /// <summary>
        /// Makes the shader's property list be logged once per session, from the first material
        /// captured.
        /// </summary>
        static bool _loggedShader;

        public static void Apply(Renderer renderer, int tier)
        {
            if (!renderer) return;
            // Renderer.materials returns instances owned by this renderer, so tinting here does
            // not touch other objects sharing the shared material.
            foreach (var material in renderer.materials)
            {
                if (!material) continue;
                // Capture runs only the first time a material is seen. Later calls reuse that
                // result, so the stored textures are never tinted ones.
                var originals = Originals.GetValue(material, Capture);
                foreach (var original in originals)
                    material.SetTexture(original.Key,
                        tier == 0 ? original.Value : Tinted(original.Value, tier));
            }
        }

        static Dictionary<string, Texture> Capture(Material mat)
        {
            if (!_loggedShader)
            {
                _loggedShader = true;
                var shader = mat.shader;
                var names = Enumerable.Range(0, shader.GetPropertyCount())
                    .Select(i => shader.GetPropertyName(i) + ":" + shader.GetPropertyType(i));
                Plugin.Log.LogInfo($"Dynamite shader '{shader.name}' properties: {string.Join(", ", names)}");
            }
            var textures = new Dictionary<string, Texture>();
            foreach (var prop in mat.GetTexturePropertyNames())
            {
                var tex = mat.GetTexture(prop);
                var lower = prop.ToLowerInvariant();
                // Skips textures that are not Texture2D, as well as normal or bump maps matched by
                // property name, so only color-bearing textures are tinted.
                if (!(tex is Texture2D) || lower.Contains("normal") || lower.Contains("bump")) continue;
                textures[prop] = tex;
                Plugin.Log.LogInfo($"Recoloring texture {prop} = '{tex.name}' ({tex.width}x{tex.height})");
            }
            return textures;
        }

        static Texture2D Tinted(Texture src, int tier)
        {
            // The second test is Unity's destroyed-object check, so a destroyed cached copy gets
            // rebuilt.
            if (Cache.TryGetValue((src, tier), out var cached) && cached) return cached;
            int w = src.width, h = src.height;
            // The source texture may not be readable, so it is blitted to an sRGB render
            // texture and read back from there.
            var rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            Graphics.Blit(src, rt);
            // The previously active render texture is kept and restored after ReadPixels, which
            // reads from whichever texture is active.
            var previous = RenderTexture.active;
            RenderTexture.active = rt;
            // Mipmaps are built only when the source has them, and Apply regenerates them after
            // the pixel edit.
            bool mips = src.mipmapCount > 1;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, mips, linear: false);
            tex.name = src.name + "_" + Plugin.Tiers[tier].Name;
            tex.filterMode = src.filterMode;
            tex.wrapMode = src.wrapMode;
            tex.anisoLevel = src.anisoLevel;
            tex.ReadPixels(new Rect(0, 0, w, h), 0, 0, recalculateMipMaps: false);
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(rt);
            // Only the tier color's hue and saturation are used; each pixel keeps its own
            // brightness.
            Color.RGBToHSV(Plugin.Tiers[tier].Color.Value, out float targetH, out float targetS, out _);
            var pixels = tex.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
            {
                var c = (Color)pixels[i];
                Color.RGBToHSV(c, out _, out float s, out float v);
                if (s < 0.2f) continue; // white and grey parts stay untouched
                // Takes the target hue, with saturation halfway between the pixel's and the
                // target's. For example, a red pixel with s 0.9 under Strong's orange (hue about
                // 0.09, s 1) gets s 0.95 at the same brightness.
                var rgb = Color.HSVToRGB(targetH, Mathf.Lerp(s, targetS, 0.5f), v);
                rgb.a = c.a;
                pixels[i] = rgb;
            }
            tex.SetPixels32(pixels);
            // The copy stays readable.
            tex.Apply(mips, makeNoLongerReadable: false);
            Cache[(src, tier)] = tex;
            return tex;
        }
    }

    // Re-tints a stick's renderers, and any inventory slot showing it, whenever its tier
    // changes.
    [HarmonyPatch(typeof(Explosive), nameof(Explosive.Update))]
    internal static class TintPatch
    {
        /// <summary>
        /// A new Seen starts at 0, so a normal stick triggers no recolor until its tier first
        /// changes.
        /// </summary>
        class Seen { public int Tier; }
        static readonly ConditionalWeakTable<Explosive, Seen> Applied =
            new ConditionalWeakTable<Explosive, Seen>();

        /// <summary>
        /// Runs on every Update but acts only when the decoded tier differs from the last one
        /// applied.
        /// </summary>
        static void Postfix(Explosive __instance)
        {
            int tier = DynamiteTier.Get(__instance);
            var seen = Applied.GetOrCreateValue(__instance);
            if (seen.Tier == tier) return;
            seen.Tier = tier;
            foreach (var r in __instance._renderers) Recolor.Apply(r, tier);
            // Keeps an inventory slot already showing this stick in step with the new tier.
            InventoryTintPatch.RefreshSlotsShowing(__instance);
        }
    }

    [HarmonyPatch(typeof(InventorySlot), nameof(InventorySlot.ApplySkin))]
    internal static class InventoryTintPatch
    {
        /// <summary>
        /// Runs after the slot has applied the item's skin, so the tint goes over it.
        /// </summary>
        static void Postfix(InventorySlot __instance, Item item)
        {
            Refresh(__instance, item);
        }

        /// <summary>
        /// Remembers tinted slots, so slots that hold tier 0 are restored only if they were tinted
        /// before.
        /// </summary>
        static readonly HashSet<InventorySlot> Tinted =
            new HashSet<InventorySlot>();

        static void Refresh(InventorySlot slot, Item item)
        {
            if (!slot || !slot._renderer) return;
            int tier = item is Explosive ? DynamiteTier.Get(item) : 0;
            // Leaves never-tinted slots alone, so their materials are not captured.
            if (tier == 0 && !Tinted.Contains(slot)) return;
            Recolor.Apply(slot._renderer, tier);
            if (tier > 0) Tinted.Add(slot);
            else Tinted.Remove(slot);
        }

        /// <summary>
        /// Only the local player's inventory slots are checked, by item identity.
        /// </summary>
        public static void RefreshSlotsShowing(Item item)
        {
            var player = Player.LocalPlayer;
            if (!player || !player.Inventory || player.Inventory._itemSlots == null) return;
            foreach (var slot in player.Inventory._itemSlots)
                if (slot && slot.Item == item) Refresh(slot, item);
        }
    }
}
