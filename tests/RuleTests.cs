/*
 * Checks the rules and error paths the jobs rely on: tag parsing, inventory set behaviour, writing
 * inventory into story variables, and how an NPC rejects a missing story or a null choice, each in
 * a freshly loaded scene with Log capturing errors.
 */
using Ink.Runtime;
using PELTAVAN.Example;
using Xunit;

namespace PELTAVAN.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class RuleTests : SceneTest
    {
        [Fact]
        public void GetTag_ParsesANameAndLogsAnUnknownOneAsNone()
        {
            // Tag names match case-sensitively; an unknown name returns None and is logged.
            Assert.Equal(InkTags.WashingMachine, Helper.GetTag("WashingMachine"));
            Assert.Equal(InkTags.None, Helper.GetTag("washingmachine"));
            Assert.Contains("No tag found for: washingmachine", Log.ToString());
        }

        [Fact]
        public void Inventory_HoldsNoDuplicatesAndIgnoresRemovingAnItemNotHeld()
        {
            // Adding a held item and removing one not held both leave the list unchanged.
            Scene.Hero.AddToInventory(InkTags.Coin);
            Scene.Hero.RemoveFromInventory(InkTags.Lockpick);
            Assert.Equal(new[] { InkTags.EnergyDrink, InkTags.Coin, InkTags.Keycard }, Scene.Hero.PlayerInventory);
        }

        [Fact]
        public void SetInventoryVariables_WritesTheHerosItemsAndEveryRegisteredNPCsItem()
        {
            // Inventory is written into the story as variable names: hero slots by position, each
            // registered NPC's item, and None when an NPC holds nothing.
            var story = new Story(DemoScene.Story("Villain").text);
            story.SetInventoryVariables();
            Assert.Equal("EnergyDrink", story.variablesState["HeroInv1"]);
            Assert.Equal("Keycard", story.variablesState["HeroInv3"]);
            Assert.Equal("Lockpick", story.variablesState["PrisonerInv"]);
            Assert.Equal("None", story.variablesState["VillainInv"]);
        }

        [Fact]
        public void NPC_RefusesAMissingStoryAndANullChoice()
        {
            // Both calls log an error and neither throws.
            Assert.False(Scene.Prisoner.LoadStory(null));
            Scene.Prisoner.ChoiceSelected(null);
            Assert.Contains("Invalid ink story asset", Log.ToString());
            Assert.Contains("Null choice selected.", Log.ToString());
        }
    }
}
