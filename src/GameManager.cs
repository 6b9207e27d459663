using System.Collections.Generic;
using UnityEngine;

namespace PELTAVAN
{
    /// <summary>
    /// Scene-wide game state: the registered NPCs, the item and character data, and the contact,
    /// relationship and ending flags that every ink story starts from and writes back to.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; private set; }

        public UISystem UI;
        public Player CurrentPlayer;
        public AudioSource ClickSource;
        public TextAsset ItemsInk;

        [Space(6)]
        public List<ItemData> Items = new List<ItemData>();
        public List<CharacterData> Characters = new List<CharacterData>();

        public Dictionary<InkTags, NPC> NPCList = new Dictionary<InkTags, NPC>();

        [Space(6)]
        public bool ContactVillain;
        public bool ContactPrisoner;
        public bool ContactLackeyOne;
        public bool ContactLackeyTwo;
        public bool ContactLackeyThree;
        public bool ContactSecondPlayer;
        public bool ContactCutHero;
        public bool ContactWashingMachine;

        // Relationships: XonY is what X thinks of Y.
        public bool VonP, VonL1, VonL2, VonL3, VonSP, VonCH, VonWM;
        public bool PonV, PonL1, PonL2, PonL3, PonSP, PonCH, PonWM;
        public bool L1onV, L1onP, L1onL2, L1onL3, L1onSP, L1onCH, L1onWM;
        public bool L2onV, L2onP, L2onL1, L2onL3, L2onSP, L2onCH, L2onWM;
        public bool L3onV, L3onP, L3onL1, L3onL2, L3onSP, L3onCH, L3onWM;
        public bool SPonV, SPonP, SPonL1, SPonL2, SPonL3, SPonCH, SPonWM;
        public bool CHonV, CHonP, CHonL1, CHonL2, CHonL3, CHonSP, CHonWM;
        public bool WMonV, WMonP, WMonL1, WMonL2, WMonL3, WMonSP, WMonCH;

        public bool Washed;
        public bool EndGame;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Player.Awake leaves the hero's controls off; the start menu turns them on.
            UI.OpenStartMenu(delegate ()
            {
                CurrentPlayer.ControlsActive = true;
                UI.SetInventoryActive(true);
            });
        }

        public void AddNPC(NPC npc)
        {
            NPCList[npc.ID] = npc;
        }

        public ItemData GetItemData(InkTags id)
        {
            return Items.Find(item => item.ID == id);
        }

        public CharacterData GetCharacterData(InkTags id)
        {
            return Characters.Find(character => character.ID == id);
        }

        public void StartOutro()
        {
            UI.OpenEndMenu();
        }
    }
}
