/*
 * Checks what loading the plugin left behind: the Info line in the log that GameTest captured, the
 * island, cost and damage bound for tiers 1 to 3, and that the methods patched under Plugin.Guid
 * are exactly the eleven listed ones.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

namespace DynamiteUpgrades.Tests
{
    public class LoadTests : GameTest
    {
        [Fact]
        public void Loading_binds_the_tiers_and_patches_every_target()
        {
            Assert.Contains("[Info   :Dynamite Upgrades] Dynamite Upgrades loaded", LoadLog);
            Assert.Equal(new[] { (3, 30, 1.6f), (4, 50, 3f), (5, 80, 5f) },
                Plugin.Tiers.Skip(1).Select(t => (t.Island.Value, t.Cost.Value, t.Damage.Value)));
            var patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.Guid))
                .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n);
            Assert.Equal(new[] {
                "BulletPurchasable.Hover", "BulletPurchasable.Interact", "ExplosionManager.ExplodeEffects",
                "ExplosionManager.RpcLogic___ObserverExplode_2290", "ExplosionManager.ServerExplode", "Explosive.Update",
                "InventorySlot.ApplySkin", "Item.GetName", "Item.LoadFromSave",
                "SaveManager.ItemToSavedItem", "Server.RpcLogic___BuyBait_3360" }, patched);
        }
    }
}
