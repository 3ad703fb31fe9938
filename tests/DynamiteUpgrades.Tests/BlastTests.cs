/*
 * Checks the blast of a stick whose tier is set on the server. The server applies a scaled copy
 * while the stick's own info keeps its stock numbers, and observers play scaled effects. Items
 * that are not sticks, tier-0 sticks, effects played outside the RPC and info that is already
 * scaled all pass through unchanged. A stick does not blast twice, and multipliers are read when
 * the blast happens.
 */
using Xunit;

namespace DynamiteUpgrades.Tests
{
    public class BlastTests : GameTest
    {
        /// <summary>
        /// xUnit makes a new test object per test, and assigning the static here points
        /// Stick.Explode at a fresh manager with empty Applied and Played.
        /// </summary>
        readonly ExplosionManager Manager = ExplosionManager.Instance = new ExplosionManager();

        /// <summary>
        /// This flattens the nine blast numbers into one tuple, so a single Assert.Equal compares
        /// them all and shows every value on failure.
        /// </summary>
        static (int, float, float, float, float, float, int, int, float) Numbers(ExplosionInfo i) =>
            (i._damage, i.damageRadius, i._forceRadius, i._itemForce, i._boatForce, i._playerForce,
                i._underwaterFishMinMax.x, i._underwaterFishMinMax.y, i._screenShakeAmount);

        [Fact]
        public void An_upgraded_stick_blasts_scaled_and_its_own_info_is_marked_exploded()
        {
            DynamiteTier.ServerSet(Stick, 2);
            Stick.Explode();
            // Fish 1 to 3 with x2.5: Unity rounds halves to even, so 2.5 gives 2 and 7.5 gives 8.
            Assert.Equal((90, 4f * 1.75f, 6f * 1.75f, 10f * 1.8f, 20f * 1.8f, 15f * 1.8f, 2, 8, 1.8f), Numbers(Manager.Applied));
            // The stock numbers left on the stick show that the server was handed a scaled copy
            // and not the stick's own info.
            Assert.Equal((30, 4f, 6f, 10f, 20f, 15f, 1, 3, 1f), Numbers(Stick._explosionInfo));
            Assert.True(Stick._explosionInfo.HasExploded);
        }

        [Fact]
        public void Observers_play_an_upgraded_sticks_effects_scaled()
        {
            DynamiteTier.ServerSet(Stick, 2);
            Stick.Explode();
            // The stub's observer RPC passes the stick's stock info, so scaled numbers here can
            // only come from the patched path.
            Assert.Equal((4f * 1.75f, 1.8f), (Manager.Played.damageRadius, Manager.Played._screenShakeAmount));
        }

        [Fact]
        public void Normal_sticks_and_other_items_blast_with_stock_numbers()
        {
            Stick.Explode();
            // At tier 0 the very same object reaches both the server and the observers, so no copy
            // is made.
            Assert.Same(Stick._explosionInfo, Manager.Applied);
            Assert.Same(Stick._explosionInfo, Manager.Played);
            var item = new Item();
            DynamiteTier.ServerSet(item, 2);
            var info = new Explosive()._explosionInfo;
            Manager.ServerExplode(item, info);
            Assert.Same(info, Manager.Applied);
        }

        [Fact]
        public void An_exploded_original_passed_in_again_is_not_applied_twice()
        {
            DynamiteTier.ServerSet(Stick, 2);
            Stick.Explode();
            var first = Manager.Applied;
            Stick.Explode();
            Assert.Same(first, Manager.Applied);
        }

        [Fact]
        public void Effects_outside_the_observer_RPC_and_scaled_info_are_left_as_they_are()
        {
            DynamiteTier.ServerSet(Stick, 2);
            Manager.ExplodeEffects(Stick._explosionInfo);
            Assert.Same(Stick._explosionInfo, Manager.Played);
            var scaled = Scaling.Scale(Stick._explosionInfo, 2);
            Stick._explosionInfo = scaled;
            Stick.Explode();
            Assert.Same(scaled, Manager.Applied);
            Assert.Same(scaled, Manager.Played);
        }

        [Fact]
        public void A_retuned_multiplier_reaches_the_next_blast()
        {
            var damage = Plugin.Tiers[2].Damage;
            try
            {
                damage.Value = 2f;
                DynamiteTier.ServerSet(Stick, 2);
                Stick.Explode();
                // The stock damage is 30, and 30 × 2 = 60, which shows the new value is read at
                // blast time.
                Assert.Equal(60, Manager.Applied._damage);
            }
            finally { damage.Value = 3f; }
        }
    }
}
