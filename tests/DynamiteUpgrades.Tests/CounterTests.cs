/*
 * Drives the bullet counter while the player holds the stick. The patched Hover offers the next
 * tier at its price in the stick's currency, and Interact buys it through Server.BuyBait with a
 * reserved bait code. The server refuses the purchase when the island is too low, the tier is
 * already at its highest, there is no server, the buyer does not hold the stick, or the money
 * falls short. Arrow counters, other held items and other bait codes keep the stock behavior, and
 * the cost is read live.
 */
using Xunit;

namespace DynamiteUpgrades.Tests
{
    public class CounterTests : GameTest
    {
        [Fact]
        public void Panel_offers_the_next_tier_with_its_price()
        {
            // CurIsland 2 is island 3, which tier 1 (Island 3) allows, so the next tier is offered
            // at $30.
            Counter.Hover();
            Assert.Equal("Upgrade Dynamite \n$30\n[E]\nDynamite -> Strong Dynamite\n" +
                "Damage x1.6   Radius x1.3\nFish from underwater blasts x1.5", Panel.Shown);
        }

        [Fact]
        public void Buying_takes_the_price_and_raises_the_tier()
        {
            Counter.Interact(Player);
            // $100 − $30 = $70.
            Assert.Equal(70, Dollars);
            Assert.Equal(1, DynamiteTier.Get(Stick));
        }

        [Fact]
        public void The_island_lock_and_Mega_stop_the_panel_and_the_purchase()
        {
            // CurIsland 1 is island 2, below tier 1's island 3, so tier 1 is locked.
            OnlineIslandManager.CurIsland = 1;
            Counter.Hover();
            Assert.StartsWith("Upgrade Dynamite (Max for this island)\n[E]", Panel.Shown);
            Counter.Interact(Player);
            Assert.Equal("Can't buy", Panel.Shown);
            DynamiteTier.ServerSet(Stick, 3);
            OnlineIslandManager.CurIsland = 4;
            Counter.Hover();
            Assert.StartsWith("Upgrade Dynamite (Max power)\n[E]\nThis dynamite can't get any stronger.", Panel.Shown);
            Counter.Interact(Player);
            // The code is sent straight to the server at cost 0; the server still refuses, because
            // the stick is at tier 3, the highest.
            Server.Instance.BuyBait(Player, CounterInteractPatch.UpgradeDynamiteCode, 0);
            Assert.Equal(100, Dollars);
            Assert.Equal(3, DynamiteTier.Get(Stick));
        }

        [Fact]
        public void Arrow_counters_and_other_held_items_keep_the_stock_counter()
        {
            var arrows = new BulletPurchasable { _forArrows = true };
            arrows.Hover();
            Assert.StartsWith("Upgrade Arrows $20", Panel.Shown);
            arrows.Interact(Player);
            Assert.Equal("Arrows upgraded", Panel.Shown);
            Player.PickUp(new Item());
            Counter.Hover();
            Assert.StartsWith("Upgrade Bullets $20", Panel.Shown);
            Counter.Interact(Player);
            Assert.Equal("Bullets upgraded", Panel.Shown);
            // $100 − $20 for arrows − $20 for bullets = $60.
            Assert.Equal(60, Dollars);
            Assert.Equal(0, DynamiteTier.Get(Stick));
        }

        [Fact]
        public void Nothing_is_bought_without_a_server_a_held_stick_or_the_money()
        {
            Server.Instance = null;
            Counter.Interact(Player);
            Server.Instance = new Server();
            // This player does not hold the stick, so the server refuses.
            Server.Instance.BuyBait(new Player(), CounterInteractPatch.UpgradeDynamiteCode, 30);
            Assert.Equal(100, Dollars);
            MoneyManager.Balance[Currency.Dollar] = 29;
            // $29 is less than the $30 cost, so the purchase is refused.
            Server.Instance.BuyBait(Player, CounterInteractPatch.UpgradeDynamiteCode, 30);
            Assert.Equal(29, Dollars);
            Assert.Equal(0, DynamiteTier.Get(Stick));
        }

        [Fact]
        public void Other_bait_codes_are_stock_bait_purchases()
        {
            // Code 3 is not the reserved one, so it is a stock bait purchase: $100 − $25 = $75.
            Server.Instance.BuyBait(Player, 3, 25);
            Assert.Equal(75, Dollars);
            Assert.Equal(0, DynamiteTier.Get(Stick));
        }

        [Fact]
        public void A_euro_stick_is_priced_and_paid_in_euros()
        {
            Stick._currency = Currency.Euro;
            Counter.Hover();
            Assert.Contains("\n€30\n", Panel.Shown);
            Counter.Interact(Player);
            // Only euros are spent: €100 − €30 = €70.
            Assert.Equal((100, 70), (Dollars, MoneyManager.Balance[Currency.Euro]));
        }

        [Fact]
        public void The_cost_is_read_live_and_a_negative_one_is_free()
        {
            var cost = Plugin.Tiers[1].Cost;
            try
            {
                cost.Value = 40;
                Counter.Hover();
                Assert.Contains("\n$40\n", Panel.Shown);
                cost.Value = -5;
                Counter.Hover();
                // A negative cost is shown and charged as 0, yet the tier is still raised.
                Assert.Contains("\n$0\n", Panel.Shown);
                Counter.Interact(Player);
                Assert.Equal(100, Dollars);
                Assert.Equal(1, DynamiteTier.Get(Stick));
            }
            finally { cost.Value = 30; }
        }
    }
}
