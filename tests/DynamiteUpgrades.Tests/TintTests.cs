/*
 * Checks the tint on an upgraded stick's main texture. After a tier is set and Update runs, the
 * stick's renderers and any inventory slot showing it swap in a hue-shifted copy, and one copy is
 * shared per texture and tier. Setting tier 0, or showing another item in the slot, puts the
 * original texture back.
 */
using UnityEngine;
using Xunit;

namespace DynamiteUpgrades.Tests
{
    public class TintTests : GameTest
    {
        /// <summary>
        /// Reads the main texture of a renderer's first material, the texture the tint replaces.
        /// </summary>
        static Texture MainTexture(Renderer renderer) => renderer.materials[0].GetTexture("_MainTex");

        [Fact]
        public void An_upgraded_sticks_red_takes_the_tiers_hue()
        {
            var material = Stick._renderers[0].materials[0];
            var white = new Color32(255, 255, 255, 255);
            var grey = new Color32(128, 128, 128, 255);
            // Kept so the test can show that the tint changes only the main texture and leaves the
            // normal map alone.
            var normals = material.GetTexture("_BumpMap");
            DynamiteTier.ServerSet(Stick, 1);
            // The tint is applied in Update, so each test calls it after changing the tier.
            Stick.Update();
            // The hue of (1, 0.55, 0), saturation halfway to its 1, value and alpha kept.
            Assert.Equal(new[] { new Color32(200, 117, 15, 255), white, grey, new Color32(150, 87, 10, 128) },
                ((Texture2D)material.GetTexture("_MainTex")).GetPixels32());
            Assert.Same(normals, material.GetTexture("_BumpMap"));
        }

        [Fact]
        public void A_slot_showing_an_upgraded_stick_is_tinted()
        {
            var slot = Player.Inventory._itemSlots[0];
            slot.ApplySkin(Stick);
            DynamiteTier.ServerSet(Stick, 1);
            Stick.Update();
            // The slot's renderer picks up the tinted copy once the stick it shows has updated.
            Assert.Equal("Dynamite_Albedo_Strong", MainTexture(slot._renderer).name);
        }

        [Fact]
        public void Tier_0_restores_the_originals_and_one_copy_serves_each_texture_and_tier()
        {
            var original = MainTexture(Stick._renderers[0]);
            var other = new Explosive();
            DynamiteTier.ServerSet(Stick, 1);
            DynamiteTier.ServerSet(other, 1);
            Stick.Update();
            other.Update();
            // Two sticks with the same texture and tier get one shared copy rather than a copy
            // each.
            Assert.Same(MainTexture(Stick._renderers[0]), MainTexture(other._renderers[0]));
            DynamiteTier.ServerSet(Stick, 0);
            Stick.Update();
            // Tier 0 puts back the exact original texture object, not an untinted copy.
            Assert.Same(original, MainTexture(Stick._renderers[0]));
        }

        [Fact]
        public void A_slot_is_restored_when_it_shows_another_item_and_other_slots_are_left_alone()
        {
            var slots = Player.Inventory._itemSlots;
            var original = MainTexture(slots[0]._renderer);
            // Slot 1 shows a non-explosive item, so it must keep the original texture after the
            // stick updates.
            slots[1].ApplySkin(new Item());
            DynamiteTier.ServerSet(Stick, 1);
            slots[0].ApplySkin(Stick);
            Stick.Update();
            Assert.NotSame(original, MainTexture(slots[0]._renderer));
            Assert.Same(original, MainTexture(slots[1]._renderer));
            // Showing another item in the slot undoes the tint without another call to Update.
            slots[0].ApplySkin(new Item());
            Assert.Same(original, MainTexture(slots[0]._renderer));
        }
    }
}
