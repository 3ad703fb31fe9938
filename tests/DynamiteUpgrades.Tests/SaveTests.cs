/*
 * Checks that an explosive's upgrade tier survives saving by riding on the saved weight. Tier 2
 * saves as 1.0002, and loading turns that back into the tier and the upgraded name. A tier is read
 * back only into an explosive and only from a weight exactly on a level.
 */
using Xunit;

namespace DynamiteUpgrades.Tests
{
    public class SaveTests : GameTest
    {
        [Fact]
        public void An_upgraded_stick_keeps_its_tier_and_name_through_save_and_load()
        {
            DynamiteTier.ServerSet(Stick, 2);
            var saved = SaveManager.ItemToSavedItem(Stick);
            // Tier 2 shows up in the saved weight as 1.0002, and loading turns it back into the
            // tier and the upgraded name.
            Assert.Equal(1.0002f, saved.Weight);
            var loaded = new Explosive();
            loaded.LoadFromSave(saved);
            Assert.Equal(2, DynamiteTier.Get(loaded));
            Assert.Equal("Super Dynamite", loaded.GetName());
        }

        [Fact]
        public void Normal_sticks_and_other_items_keep_their_stock_weight_and_name()
        {
            var rod = new Item { name = "Rod", _weight = 0.5f };
            DynamiteTier.ServerSet(rod, 2);
            Stick._weight = 0.5f;
            // The rod is a plain Item, so its tier leaves its saved weight at 0.5, as does a stick
            // with no tier set.
            Assert.Equal((0.5f, 0.5f), (SaveManager.ItemToSavedItem(Stick).Weight, SaveManager.ItemToSavedItem(rod).Weight));
            Assert.Equal(("Dynamite", "Rod"), (Stick.GetName(), rod.GetName()));
            var other = new Item();
            // Even an exact level weight gives tier 0 when it is loaded into a plain Item.
            other.LoadFromSave(new SavedItem { Weight = 1.0002f });
            Assert.Equal(0, DynamiteTier.Get(other));
        }

        [Theory, InlineData(1.00013f), InlineData(1.0004f), InlineData(0.9999f)]
        public void A_saved_weight_off_a_level_loads_as_normal_dynamite(float weight)
        {
            // Each of these weights misses a level, so it loads as tier 0.
            Stick.LoadFromSave(new SavedItem { Weight = weight });
            Assert.Equal(0, DynamiteTier.Get(Stick));
        }
    }
}
