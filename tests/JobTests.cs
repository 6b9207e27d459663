/*
 * Drives the example's scene end to end, through typed commands and direct input, to check each
 * job: starting, walking, targeting, talking, story state, trading, ending, inventory pointing,
 * item use, pausing and direct NPC calls. SceneTest's constructor sends standard error into Log
 * and loads a fresh scene before every test, so each test begins at the start menu with an empty
 * log. Do feeds commands to Program.Command and returns Program.Screen, and the helper predicates
 * read what is shown. Test parallelization is turned off because the tests share the global error
 * stream, the Instance singletons and the scene loader.
 */
using System;
using System.IO;
using System.Linq;
using PELTAVAN;
using PELTAVAN.Example;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELTAVAN.Tests
{
    /// <summary>Loads the example's scene afresh for each test, with the log captured.</summary>
    public abstract class SceneTest
    {
        /// <summary>
        /// Captured once, so after a reload (see Pause) this still refers to the earlier scene
        /// while DemoScene.Current is a new one.
        /// </summary>
        protected readonly DemoScene Scene;
        protected readonly StringWriter Log = new StringWriter();

        protected SceneTest()
        {
            // Redirected before Load, so errors written while the scene builds or during the test
            // end up in Log, which Talk and RuleTests search.
            Console.SetError(Log);
            DemoScene.Load();
            Scene = DemoScene.Current;
        }

        /// <summary>Runs example commands, each with its frames, and returns what the screen shows.</summary>
        protected static string Do(params string[] commands)
        {
            // Each command is split on single spaces, so "move -1 0 60" becomes four arguments; a
            // non-null return from Command fails the test.
            foreach (var command in commands)
                Assert.Null(Program.Command(command.Split(' ')));
            // Only the screen after the last command is returned.
            return Program.Screen();
        }

        /// <summary>
        /// True when at least one shown object has this name.
        /// </summary>
        protected static bool Shown(string name) => Program.Shown(name).Any();

        protected static string Text(GameObject shown) => shown.GetComponent<TextMeshProUGUI>().text;

        /// <summary>
        /// Highlight is judged by whether the NPC's second child is active, so this depends on the
        /// child order the scene builds.
        /// </summary>
        protected static bool Highlighted(NPC npc) => npc.transform.GetChild(1).gameObject.activeSelf;
    }

    /// <summary>One test a job of ../shared/JOBS.md, through the scene that the example builds.</summary>
    public class JobTests : SceneTest
    {
        /// <summary>
        /// Before Start the controls are off, so a move leaves the hero at x 0; clicking Start
        /// plays the click sound once and lists the three starting items in inventory order.
        /// </summary>
        [Fact]
        public void Start_ShowsTheStartMenuThenStartTurnsControlsAndInventoryOn()
        {
            Assert.Same(Scene.Manager, GameManager.Instance);
            // Keys are sorted so the check does not depend on the order in which NPCs registered.
            Assert.Equal(new[] { InkTags.Villain, InkTags.Prisoner }, GameManager.Instance.NPCList.Keys.OrderBy(k => k));
            Assert.True(Shown("StartMenu"));
            Do("move 1 0");
            Assert.Equal(0f, Scene.Hero.transform.position.x);

            Do("click Start");
            Assert.Equal(1, Scene.Manager.ClickSource.PlayCount);
            Assert.True(Scene.Hero.ControlsActive);
            Assert.False(Shown("StartMenu"));
            Assert.Equal(new[] { "Energy drink", "Coin", "Keycard" }, Program.Shown("Name").Select(Text));
        }

        /// <summary>
        /// Holding MoveX at 1 for 15 frames, then one frame at 0, should cover PlayerSpeed times
        /// 0.5; flipX is true facing right and false facing left; 90 frames upward still leave y
        /// between 1 and 2 because the environment stops the hero.
        /// </summary>
        [Fact]
        public void Walk_MovesAtPlayerSpeedFacesTheWayAndStopsAtTheEnvironment()
        {
            Do("click Start");
            var input = MyInputManager.Instance.Player;
            input.SetAxis((int)InputActions.MoveX, 1);
            EngineLoop.Run(15);
            Assert.True(Scene.Hero.GetComponent<Animator>().GetBool("IsWalking"));
            Assert.True(Scene.Hero.GetComponent<SpriteRenderer>().flipX);
            input.SetAxis((int)InputActions.MoveX, 0);
            EngineLoop.Run(1);
            Assert.False(Scene.Hero.GetComponent<Animator>().GetBool("IsWalking"));
            Assert.Equal(Scene.Hero.PlayerSpeed * 0.5f, Scene.Hero.transform.position.x, 3);

            Do("move -1 0 5");
            Assert.False(Scene.Hero.GetComponent<SpriteRenderer>().flipX);
            Do("move 0 1 90");
            Assert.InRange(Scene.Hero.transform.position.y, 1f, 2f);
        }

        [Fact]
        public void Target_HighlightsTheNearestNPCInRangeAndRetargetsOnLeaving()
        {
            // The Villain is moved to x -5 so both NPCs lie to the left: after 60 frames only the
            // Prisoner is highlighted, 15 more move the target to the Villain, and 60 frames back
            // to the right leave neither highlighted.
            Scene.Villain.transform.position = new Vector3(-5, 0, 0);
            Do("click Start", "move -1 0 60");
            Assert.True(Highlighted(Scene.Prisoner));
            Assert.False(Highlighted(Scene.Villain));
            Do("move -1 0 15");
            Assert.False(Highlighted(Scene.Prisoner));
            Assert.True(Highlighted(Scene.Villain));
            Do("move 1 0 60");
            Assert.False(Highlighted(Scene.Prisoner) || Highlighted(Scene.Villain));
        }

        [Fact]
        public void Talk_TypesEachLineWithItsSpeakerOffersChoicesAndGivesControlsBack()
        {
            // Interact with no NPC in range opens no bubble.
            Do("click Start", "press Interact");
            Assert.False(Shown("ChatBubble"));

            Do("move -1 0");
            // Pressing directly and running only 3 frames catches the first line partway through
            // typing, with 1 to 10 characters shown.
            MyInputManager.Instance.Player.PressButton((int)InputActions.Interact);
            EngineLoop.Run(3);
            Assert.False(Shown("Inventory"));
            Assert.False(Scene.Hero.ControlsActive);
            var line = Program.Shown("Text").Single();
            Assert.InRange(Text(line).Length, 1, 10);
            Assert.Equal("Prisoner", Text(Program.Shown("Name").Single()));
            // The story's unknown tag is logged as an error and the conversation still runs.
            Assert.Contains("Error: No tag found for: Guard", Log.ToString());
            // One frame after DialogContinue the whole line shows, so a press during typing
            // completes the line.
            MyInputManager.Instance.Player.PressButton((int)InputActions.DialogContinue);
            EngineLoop.Run(1);
            Assert.Equal("Psst! Over here, behind the bars.", Text(line));
            EngineLoop.Run(5);

            Do("press DialogContinue");
            Assert.Equal("Phew, you need a wash.", Text(line));
            Do("press DialogContinue");
            Assert.Equal(new[] { "Trade a coin for the lockpick", "Ask where to wash" }, Program.Shown("Label").Select(Text));

            // The second choice gives a line spoken by the hero, so the hero nameplate shows and
            // the NPC one does not.
            Do("click Choice 2");
            Assert.Equal("I found a tap and scrubbed up.", Text(line));
            Assert.True(Shown("HeroNameplate"));
            Assert.False(Shown("NPCNameplate"));
            Do("press DialogContinue", "press DialogContinue");
            Assert.False(Shown("ChatBubble"));
            Assert.True(Shown("Inventory"));
            Assert.True(Scene.Hero.ControlsActive);
        }

        [Fact]
        public void StoryState_FlowsBackToTheManagerAndIntoTheNextStory()
        {
            Do("click Start", "move -1 0", "press Interact", "press DialogContinue", "press DialogContinue", "click Choice 2",
                "press DialogContinue", "press DialogContinue");
            // The Prisoner's story has set these manager flags by the time the conversation
            // closes.
            Assert.True(Scene.Manager.ContactPrisoner);
            Assert.True(Scene.Manager.Washed);
            Assert.False(Scene.Manager.ContactVillain);

            // The Villain's story reads Washed, so it opens with the washed line instead of the
            // unwashed one.
            Do("move 1 0 60", "press Interact");
            Assert.Equal("So you finally washed. Speak.", Text(Program.Shown("Text").Single()));
            Assert.True(Scene.Manager.ContactVillain);
        }

        [Fact]
        public void Trade_SwapsTheGivenItemForTheOneTheNPCHeld()
        {
            // The first choice trades: Coin leaves the hero's list and Lockpick is appended at the
            // end, while the Prisoner now holds the Coin.
            Do("click Start", "move -1 0", "press Interact", "press DialogContinue", "press DialogContinue", "click Choice 1");
            Assert.Equal(new[] { InkTags.EnergyDrink, InkTags.Keycard, InkTags.Lockpick }, Scene.Hero.PlayerInventory);
            Assert.Equal(InkTags.Coin, Scene.Prisoner.CurrentInventoryItem);
            Assert.True(Scene.Manager.PonV);
            Do("press DialogContinue", "press DialogContinue");
            Assert.Equal(new[] { "Energy drink", "Keycard", "Lockpick" }, Program.Shown("Name").Select(Text));
        }

        [Fact]
        public void End_AStoryThatSetsEndGameOpensTheEndMenuAndKeepsControlsOff()
        {
            // Moving right reaches the Villain, whose first choice ends the game: the end menu
            // opens and controls stay off.
            Do("click Start", "move 1 0", "press Interact", "press DialogContinue", "press DialogContinue", "click Choice 1",
                "press DialogContinue");
            Assert.True(Shown("EndMenu"));
            Assert.False(Shown("Inventory"));
            Assert.False(Scene.Hero.ControlsActive);
        }

        [Fact]
        public void InventoryList_PointingShowsTheRowDetailsExceptWhileAnItemRuns()
        {
            Do("click Start");
            // The first row's first child holds the item image.
            var image = Program.Shown("ItemRow").First().transform.GetChild(0);
            Assert.Equal("EnergyDrink", image.GetComponent<UnityEngine.UI.Image>().sprite.name);
            // Pointing at row 2 (the Coin) shows exactly one description, highlight and Use
            // button; moving away hides all three.
            Do("point 2");
            Assert.Equal(new[] { "One shiny coin." }, Program.Shown("Description").Select(Text));
            Assert.Single(Program.Shown("Highlight"));
            Assert.Single(Program.Shown("Use"));
            Do("away 2");
            Assert.False(Shown("DescriptionBox") || Shown("Highlight") || Shown("Use"));

            // Once item 1 is running, pointing at its row again shows no Use button.
            Do("point 1", "click Use 1", "point 1");
            Assert.False(Shown("Use"));
        }

        [Fact]
        public void UseAnItem_PlaysItsLinesInTheHeroBubbleThenTheDrinkBecomesAShirt()
        {
            // PlayCount reaches 2: one click for Start and one for Use.
            Do("click Start", "point 1", "click Use 1");
            Assert.Equal(2, Scene.Manager.ClickSource.PlayCount);
            Assert.False(Scene.Hero.ControlsActive);
            Assert.EndsWith("Hero says: Glug, glug, glug.", Program.Screen());
            Assert.EndsWith("Hero says: Oops, most of it went down my shirt.", Do("press DialogContinue"));
            Do("press DialogContinue");

            // The drink is removed and SoiledShirt is appended after the remaining items.
            Assert.Equal(new[] { InkTags.Coin, InkTags.Keycard, InkTags.SoiledShirt }, Scene.Hero.PlayerInventory);
            Assert.True(Scene.Hero.ControlsActive);
            // Each row's second child shows the name the manager holds for that row's item.
            foreach (var shownRow in Program.Shown("ItemRow"))
            {
                var item = shownRow.GetComponent<UIInventoryItem>().CurrentItemID;
                Assert.Equal(Scene.Manager.GetItemData(item).ItemName, Text(shownRow.transform.GetChild(1).gameObject));
            }
        }

        [Fact]
        public void Pause_OpensUnlessAMenuShowsNoClosesYesReloadsExitQuits()
        {
            // Pause does nothing while the start menu shows.
            Do("press Pause");
            Assert.False(Shown("PauseMenu"));
            Do("click Start", "move -1 0", "press Pause");
            Assert.True(Shown("PauseMenu"));
            Do("click No");
            Assert.False(Shown("PauseMenu"));

            Do("press Pause", "click Yes");
            // Yes reloads the scene: a new scene object whose manager is the new Instance, back at
            // the start menu with the hero at x 0.
            Assert.NotSame(Scene, DemoScene.Current);
            Assert.Same(DemoScene.Current.Manager, GameManager.Instance);
            Assert.True(Shown("StartMenu"));
            Assert.Equal(0f, DemoScene.Current.Hero.transform.position.x);

            Do("click Start", "press Pause", "click Exit");
            Assert.True(Application.HasQuit);
        }

        [Fact]
        public void Calls_NPCChatBubbleFocusAndNewStory()
        {
            // 30 frames are enough to type "Hello." and call the callback; the bubble is the NPC's
            // first child and receives Open and Close triggers.
            bool typed = false;
            Scene.Prisoner.OpenChatBox("Hello.", () => typed = true);
            EngineLoop.Run(30);
            Assert.True(typed);
            var bubble = Scene.Prisoner.transform.GetChild(0);
            Assert.Equal("Open", bubble.GetComponent<Animator>().LastTrigger);
            Assert.Equal("Hello.", bubble.GetChild(0).GetComponent<TextMeshProUGUI>().text);
            Scene.Prisoner.CloseChatBox();
            Assert.Equal("Close", bubble.GetComponent<Animator>().LastTrigger);

            // The NPC's third child holds the camera; focus sets its priority to 10 and unfocus
            // back to 0.
            var camera = Scene.Prisoner.transform.GetChild(2).GetComponent<Cinemachine.CinemachineVirtualCamera>();
            Scene.Prisoner.SetFocus(true);
            Assert.Equal(10, camera.Priority);
            Scene.Prisoner.SetFocus(false);
            Assert.Equal(0, camera.Priority);

            // After the Prisoner is given the Villain's story, talking to the Prisoner plays the
            // Villain's unwashed line.
            Scene.Prisoner.LoadNewStory(DemoScene.Story("Villain"));
            Do("click Start", "move -1 0", "press Interact");
            Assert.Equal("Ugh, you stink. Go wash first.", Text(Program.Shown("Text").Single()));
        }
    }
}
