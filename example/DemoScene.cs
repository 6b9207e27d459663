/*
 * Builds the whole demo out of plain objects: an input object, a canvas holding the chat bubble,
 * inventory, menus and two parentless prefabs, a game manager with item and character tables, the
 * hero, two NPCs and a wall. Load registers a factory under Name and loads it; the factory stores
 * the built scene in Current, where Program finds the UI, hero, NPCs and canvas. Fields the scene
 * file would fill, private ones included, are written by name through Set, so each string passed
 * to Set must match a field of the target's type or one of its base types. EngineLoop sends Awake,
 * Start and Update in object creation order, so the order of creation here is also the order of
 * those calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PELTAVAN.Example
{
    /// <summary>
    /// Builds the game's scene in code, setting the fields that the scene file would set.
    /// </summary>
    public class DemoScene
    {
        public const string Name = "Main";
        /// <summary>
        /// Shared by the wall and the hero's mask: 1 &lt;&lt; 8 = 256, and EngineLoop.Raycast keeps
        /// a circle only if mask &amp; (1 &lt;&lt; layer) is non-zero, so the wall (256 &amp; 256)
        /// can be hit but the NPC triggers on layer 0 (256 &amp; 1 = 0) cannot.
        /// </summary>
        public const int EnvironmentLayer = 8;

        public static DemoScene Current { get; private set; }

        public GameManager Manager;
        public UISystem UI;
        public Player Hero;
        public NPC Prisoner, Villain;
        public Transform Canvas;

        /// <summary>Registers the scene, loads it and runs its first frame.</summary>
        public static void Load()
        {
            SceneManager.Register(Name, () => Current = new DemoScene());
            SceneManager.LoadScene(Name);
            // One frame: it begins with SceneManager.LoadPending, then its Awake, Start and Update
            // passes reach every active component that exists by then.
            EngineLoop.Run(1);
        }

        DemoScene()
        {
            // Created first so that MyInputManager.Awake, which sets Instance and its Rewired
            // player, runs before any later component's Awake.
            new GameObject("Input").AddComponent<MyInputManager>();
            BuildUI();

            var manager = new GameObject("GameManager", typeof(AudioSource));
            Manager = manager.AddComponent<GameManager>();
            Manager.ClickSource = manager.GetComponent<AudioSource>();
            Manager.ItemsInk = Story("Items");
            Manager.UI = UI;
            Manager.Items = new List<ItemData>
            {
                Item(InkTags.EnergyDrink, "Energy drink", "Fizzy, sticky and very blue."),
                Item(InkTags.SoiledShirt, "Soiled shirt", "Blue and sticky."),
                Item(InkTags.Coin, "Coin", "One shiny coin."),
                Item(InkTags.Keycard, "Keycard", "Opens the boss's office."),
                Item(InkTags.Lockpick, "Lockpick", "Bent, but it works.")
            };
            Manager.Characters = new List<CharacterData>
            {
                new CharacterData { ID = InkTags.Villain, Name = "The Boss", CharacterSprite = Blank("Villain") },
                new CharacterData { ID = InkTags.Prisoner, Name = "Prisoner", CharacterSprite = Blank("Prisoner") }
            };

            // The Rigidbody2D makes the hero the body that EngineLoop tests against trigger
            // circles; the Animator holds the IsWalking bool that Program.Screen prints.
            Hero = Character("Hero", Vector3.zero, typeof(Rigidbody2D), typeof(Animator)).AddComponent<Player>();
            Manager.CurrentPlayer = Hero;
            Hero.PlayerSpeed = 2f;
            Hero.PlayerInventory = new List<InkTags> { InkTags.EnergyDrink, InkTags.Coin, InkTags.Keycard };
            Hero._EnviroLayerMask = 1 << EnvironmentLayer;
            SetBubble(Hero);
            // Set throws MissingFieldException if Player and its base types no longer declare
            // these names.
            Set(Hero, "_Rigidbody", Hero.GetComponent<Rigidbody2D>());
            Set(Hero, "_HeroAnimator", Hero.GetComponent<Animator>());

            // Each NPC loads Stories/<ID>.json, here Prisoner.json and Villain.json; the prisoner
            // starts holding a Lockpick, the villain nothing.
            Prisoner = NPC(InkTags.Prisoner, new Vector3(-3, 0, 0), InkTags.Lockpick);
            Villain = NPC(InkTags.Villain, new Vector3(3, 0, 0), InkTags.None);

            // Not a trigger, so it draws no trigger messages and only matters to raycasts; centre
            // (0, 3) and radius 1 put its lower edge at y = 2.
            var wall = new GameObject("Wall", typeof(CircleCollider2D)) { layer = EnvironmentLayer };
            wall.transform.position = new Vector3(0, 3, 0);
            wall.GetComponent<CircleCollider2D>().radius = 1f;
        }

        void BuildUI()
        {
            // Root of everything Program.Screen and Program.Shown walk; UI placed outside it is
            // never printed or clickable.
            Canvas = UIObject("Canvas", null).transform;
            UI = Canvas.gameObject.AddComponent<UISystem>();

            var bubble = UIObject("ChatBubble", Canvas);
            Set(UI, "_BubbleParent", bubble.transform);
            Set(UI, "_HeroImageParent", UIObject("HeroPortrait", bubble.transform, false).transform);
            // Find searches only bubble's direct children, so HeroPortrait must already exist
            // there, as the line above makes it.
            Set(UI, "_HeroImage", UIObject("HeroImage", Find(bubble, "HeroPortrait"), true, typeof(Image)).GetComponent<Image>());
            Set(UI, "_HeroNameplate", Text("HeroNameplate", bubble.transform, "Hero", false).transform);
            Set(UI, "_NPCImageParent", UIObject("NPCPortrait", bubble.transform, false).transform);
            Set(UI, "_NPCImage", UIObject("NPCImage", Find(bubble, "NPCPortrait"), true, typeof(Image)).GetComponent<Image>());
            Set(UI, "_NPCNameplate", UIObject("NPCNameplate", bubble.transform, false).transform);
            Set(UI, "_NPCName", Text("Name", Find(bubble, "NPCNameplate"), "").GetComponent<TextMeshProUGUI>());
            Set(UI, "_ChatText", Typer(bubble.transform));
            Set(UI, "_ChatTextParent", UIObject("Choices", bubble.transform).transform);

            // Parentless and inactive, the prefab is neither printed nor updated; Instantiate
            // copies it with its Label child and repoints the copy's _ChoiceText to the copied
            // Label.
            var choice = UIObject("Choice", null, false, typeof(ChoiceButton));
            Set(choice.GetComponent<ChoiceButton>(), "_ChoiceText", Text("Label", choice.transform, "").GetComponent<TextMeshProUGUI>());
            Set(UI, "_ChatChoicePrefab", choice.GetComponent<ChoiceButton>());

            var inventory = UIObject("Inventory", Canvas, false);
            Set(UI, "_InventoryParent", inventory.transform);
            Set(UI, "_ItemParent", UIObject("Items", inventory.transform).transform);
            // Use must stay a direct child of the row, because Program.Click reaches the row's
            // UIInventoryItem through the Use object's parent.
            var row = UIObject("ItemRow", null, false, typeof(UIInventoryItem));
            var rowItem = row.GetComponent<UIInventoryItem>();
            Set(rowItem, "_InventoryImage", UIObject("Image", row.transform, true, typeof(Image)).GetComponent<Image>());
            Set(rowItem, "_ItemNameText", Text("Name", row.transform, "").GetComponent<TextMeshProUGUI>());
            Set(rowItem, "_DescriptionBox", UIObject("DescriptionBox", row.transform, false).transform);
            Set(rowItem, "_DescriptionText", Text("Description", Find(row, "DescriptionBox"), "").GetComponent<TextMeshProUGUI>());
            Set(rowItem, "_Highlight", UIObject("Highlight", row.transform, false).transform);
            Set(rowItem, "_UseButton", Text("Use", row.transform, "Use", false).transform);
            Set(UI, "_ItemPrefab", rowItem);

            // Each word becomes a text child of a hidden menu, named after the word; The End and
            // Quit to the start? act only as labels, since Program.Click has no case for them.
            Set(UI, "_StartMenuParent", Menu("StartMenu", "Start"));
            Set(UI, "_EndMenuParent", Menu("EndMenu", "The End", "Exit"));
            Set(UI, "_PauseMenu", Menu("PauseMenu", "Quit to the start?", "Yes", "No", "Exit"));
        }

        RectTransform Menu(string name, params string[] buttons)
        {
            var menu = UIObject(name, Canvas, false);
            foreach (var button in buttons)
                Text(button, menu.transform, button);
            return (RectTransform)menu.transform;
        }

        NPC NPC(InkTags id, Vector3 position, InkTags item)
        {
            // No Rigidbody2D, so the NPC never gets trigger messages itself; the hero's components
            // receive them, with this circle as the other collider.
            var body = Character(id.ToString(), position, typeof(CircleCollider2D));
            body.tag = "NPC";
            var trigger = body.GetComponent<CircleCollider2D>();
            trigger.isTrigger = true;
            // Entered when the hero is within 1.5 of the centre: for the prisoner at (-3, 0), x =
            // -1.5 is inside and x = -1.4 is not.
            trigger.radius = 1.5f;

            var npc = body.AddComponent<NPC>();
            npc.ID = id;
            npc.CurrentInventoryItem = item;
            npc.LoadNewStory(Story(id.ToString()));
            SetBubble(npc);
            Set(npc, "_Collider", trigger);
            // Program.Screen reports an NPC as highlighted while this child's own activeSelf is
            // true.
            var highlight = new GameObject("Highlight");
            highlight.transform.SetParent(body.transform);
            highlight.SetActive(false);
            Set(npc, "_Highlight", highlight);
            var camera = new GameObject("Camera", typeof(CinemachineVirtualCamera));
            camera.transform.SetParent(body.transform);
            Set(npc, "_ActionCamera", camera.GetComponent<CinemachineVirtualCamera>());
            return npc;
        }

        static GameObject Character(string name, Vector3 position, params System.Type[] components)
        {
            // SpriteRenderer is always added, since SetBubble reads it into _SprRend and
            // Program.Screen reads its flipX.
            var character = new GameObject(name, components.Append(typeof(SpriteRenderer)).ToArray());
            character.transform.position = position;
            character.GetComponent<SpriteRenderer>().sprite = Blank(name);
            return character;
        }

        /// <summary>The character's own chat bubble: an animator that opens and closes it, and a typer.</summary>
        static void SetBubble(MonoBehaviour owner)
        {
            var bubble = new GameObject("Bubble", typeof(Animator));
            bubble.transform.SetParent(owner.transform);
            Set(owner, "_SprRend", owner.GetComponent<SpriteRenderer>());
            Set(owner, "_ChatBubbleParent", bubble);
            Set(owner, "_ChatAnim", bubble.GetComponent<Animator>());
            // Added last, so the typer's Text is the final object in the bubble's subtree, which
            // Program.Screen reads with Last() while the Animator's last trigger is Open.
            Set(owner, "_ChatText", Typer(bubble.transform));
        }

        static UITextTyper Typer(Transform parent)
        {
            var text = Text("Text", parent, "");
            var typer = text.AddComponent<UITextTyper>();
            Set(typer, "_Text", text.GetComponent<TextMeshProUGUI>());
            return typer;
        }

        static GameObject UIObject(string name, Transform parent, bool active = true, params System.Type[] components)
        {
            var ui = new GameObject(name, components.Append(typeof(RectTransform)).ToArray());
            ui.transform.SetParent(parent);
            ui.SetActive(active);
            return ui;
        }

        static GameObject Text(string name, Transform parent, string text, bool active = true)
        {
            var ui = UIObject(name, parent, active, typeof(TextMeshProUGUI));
            ui.GetComponent<TextMeshProUGUI>().SetText(text);
            return ui;
        }

        /// <summary>
        /// Only direct children are searched; First throws InvalidOperationException when none
        /// matches, and among duplicates the earliest-added child wins.
        /// </summary>
        static Transform Find(GameObject parent, string name) =>
            Enumerable.Range(0, parent.transform.childCount).Select(parent.transform.GetChild).First(child => child.gameObject.name == name);

        static ItemData Item(InkTags id, string name, string description) =>
            new ItemData { ID = id, ItemName = name, ItemDescription = description, ItemSprite = Blank(id.ToString()) };

        /// <summary>A blank placeholder for the art.</summary>
        static Sprite Blank(string name) => new Sprite { name = name };

        /// <summary>
        /// Reads &lt;base directory&gt;/Stories/&lt;name&gt;.json; a missing file throws from
        /// File.ReadAllText and stops the build.
        /// </summary>
        public static TextAsset Story(string name) =>
            new TextAsset(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Stories", name + ".json")));

        /// <summary>Sets a serialized field, as the scene file would.</summary>
        static void Set(object target, string field, object value)
        {
            // Walks the base types because GetField with NonPublic does not return private fields
            // declared on a base class; the most derived declaration wins.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }
    }
}
