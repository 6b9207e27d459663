/*
 * Drives the game's UI: the dialogue bubble with speaker portrait and choice buttons, the
 * inventory panel, and the start, end and pause menus. Inventory slots and choice buttons come
 * from two pools in which an inactive object counts as free, so hiding an object returns it.
 * UpdateInventoryList and ResetChat hide everything first, and slots or buttons are then taken as
 * needed. OpenBox sets the text and portrait before typing begins and passes the typing callback
 * on. Awake publishes the instance through a static property that other scripts use.
 */
using Ink.Runtime;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PELTAVAN
{
    public class UISystem : MonoBehaviour
    {
        [SerializeField]
        RectTransform _BubbleParent;
        [SerializeField]
        RectTransform _ChatTextParent;
        [SerializeField]
        UITextTyper _ChatText;
        [SerializeField]
        ChoiceButton _ChatChoicePrefab;
        [Space(8)]

        [SerializeField]
        RectTransform _HeroImageParent;
        [SerializeField]
        Image _HeroImage;
        [SerializeField]
        RectTransform _HeroNameplate;
        [Space(8)]

        [SerializeField]
        RectTransform _NPCImageParent;
        [SerializeField]
        Image _NPCImage;
        [SerializeField]
        RectTransform _NPCNameplate;
        [SerializeField]
        TextMeshProUGUI _NPCName;
        string _CurrentCharacterTag;

        [SerializeField]
        RectTransform _InventoryParent;
        [SerializeField]
        RectTransform _ItemParent;
        [SerializeField]
        UIInventoryItem _ItemPrefab;
        /// <summary>
        /// Pooled slots; an entry is free while its GameObject is inactive in the hierarchy.
        /// </summary>
        List<UIInventoryItem> _ItemPool = new List<UIInventoryItem>();

        List<ChoiceButton> _ChoiceButtonList = new List<ChoiceButton>();

        [SerializeField]
        RectTransform _StartMenuParent;
        [SerializeField]
        RectTransform _EndMenuParent;

        Action _StartAction;

        [SerializeField]
        RectTransform _PauseMenu;

        public static UISystem Instance { get; private set; }



        private void Awake()
        {
            // Assigned in Awake so other scripts can use Instance from their Start.
            Instance = this;
        }
        private void Start()
        {
            // The bubble stays hidden until OpenBox is called.
            _BubbleParent.gameObject.SetActive(false);
        }

        private void Update()
        {
            // Polled every frame; OpenPauseMenu ignores the press while any menu is already open.
            if(MyInputManager.Instance.Player.GetButtonDown(3))
                OpenPauseMenu();
        }


        public void UpdateInventoryList()
        {
            // Every slot is hidden first so all become free; with five pooled slots and three
            // items, the first three are reused and two stay hidden.
            foreach (var item in _ItemPool)
            {
                item.gameObject.SetActive(false);
            }

            foreach (var item in GameManager.Instance.CurrentPlayer.PlayerInventory)
            {
                UIInventoryItem inventoryItem = GetInventoryItem();
                inventoryItem.InitializeItem(item);
                inventoryItem.gameObject.SetActive(true);
            }
        }


        UIInventoryItem GetInventoryItem()
        {
            if (_ItemPool.Count > 0)
            {
                // Returns the first inactive entry. activeInHierarchy is also false for every
                // entry while _InventoryParent is hidden, so the list should be rebuilt with the
                // panel shown, as SetInventoryActive does.
                for (int i = 0; i < _ItemPool.Count; i++)
                {
                    if (!_ItemPool[i].gameObject.activeInHierarchy)
                        return _ItemPool[i];
                }
            }

            // No free slot, so a new one is made under _ItemParent and kept in the pool for reuse.
            var inventoryItem = Instantiate(_ItemPrefab, _ItemParent);
            _ItemPool.Add(inventoryItem);

            return inventoryItem;
        }



        public void SetInventoryActive(bool isActive)
        {
            _InventoryParent.gameObject.SetActive(isActive);

            // Rebuilt only when shown, after the panel has been activated.
            if (isActive)
            {
                UpdateInventoryList();
            }
        }


        public void OpenBox(string text, List<string> currentTags, Action waitingOnTyping)
        {
            _BubbleParent.gameObject.SetActive(true);
            _ChatText.SetText(text);

            // With no tags, whatever portrait was shown before stays.
            if (currentTags.Count > 0)
            {
                ClearCharacter();

                // A "Hero" tag wins. Otherwise the first tag with character data sets the NPC
                // portrait. If no tag matches, no portrait shows, since ClearCharacter has hidden
                // both.
                if (currentTags.Contains("Hero"))
                {
                    _HeroImageParent.gameObject.SetActive(true);
                    _HeroNameplate.gameObject.SetActive(true);
                }
                else
                {
                    foreach (var tag in currentTags)
                    {
                        var data = GameManager.Instance.GetCharacterData(Helper.GetTag(tag));

                        if (data != null)
                        {
                            _NPCImage.sprite = data.CharacterSprite;
                            _NPCImageParent.gameObject.SetActive(true);
                            _NPCNameplate.gameObject.SetActive(true);
                            _NPCName.SetText(data.Name);
                            break;
                        }
                    }
                }
            }
            // Typing starts last, after text and portrait are set; the typer receives
            // waitingOnTyping.
            _ChatText.StartTyping(waitingOnTyping);
        }

        void ClearCharacter()
        {
            _HeroImageParent.gameObject.SetActive(false);
            _HeroNameplate.gameObject.SetActive(false);
            _NPCImageParent.gameObject.SetActive(false);
            _NPCNameplate.gameObject.SetActive(false);
        }
        public void AddChoice(List<Choice> newChoices, Action<Choice> choiceSelectedCallback)
        {
            // Buttons are added to any still shown; call ResetChat first to replace them. Each
            // button gets the same selection callback.
            foreach (var item in newChoices)
            {
                var choice = GetChoice();
                choice.gameObject.SetActive(true);
                choice.InitializeChoice(item);
                choice.ChoiceSelectedCallback = choiceSelectedCallback;
            }
        }

        public void CloseBox()
        {
            _BubbleParent.gameObject.SetActive(false);
            // Clears the text and hides every choice button, which returns them to the pool.
            ResetChat();
            ClearCharacter();
        }

        public void ResetChat()
        {
            _ChatText.Clear();
            foreach (var choice in _ChoiceButtonList)
            {
                choice.gameObject.SetActive(false);
            }
        }

        ChoiceButton GetChoice()
        {
            if (_ChoiceButtonList.Count > 0)
            {
                for (int i = 0; i < _ChoiceButtonList.Count; i++)
                {
                    if (!_ChoiceButtonList[i].gameObject.activeInHierarchy)
                        return _ChoiceButtonList[i];
                }
            }

            var choice = Instantiate(_ChatChoicePrefab, _ChatTextParent);
            _ChoiceButtonList.Add(choice);

            return choice;
        }

        public void OpenStartMenu(Action startCallback)
        {
            _StartMenuParent.gameObject.SetActive(true);
            // Kept for StartPressed to invoke.
            _StartAction = startCallback;
        }

        public void StartPressed()
        {
            GameManager.Instance.ClickSource.Play();
            // The callback runs before the start menu is hidden.
            _StartAction?.Invoke();
            _StartMenuParent.gameObject.SetActive(false);
        }

        public void OpenEndMenu()
        {
            _EndMenuParent.gameObject.SetActive(true);
        }

        public void OpenPauseMenu()
        {
            // Opens only when no start, end or pause menu is showing.
            if (_StartMenuParent.gameObject.activeInHierarchy || _EndMenuParent.gameObject.activeInHierarchy || _PauseMenu.gameObject.activeInHierarchy)
                return;

            _PauseMenu.gameObject.SetActive(true);
        }

        public void QuitYesPressed()
        {
            GameManager.Instance.ClickSource.Play();
            // Reloading the active scene by name restarts it from its initial state.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        public void ExitPressed()
        {
            Application.Quit();
        }

        public void QuitNoPressed()
        {
            GameManager.Instance.ClickSource.Play();
            // Hides only the pause menu; other UI is left as it was.
            _PauseMenu.gameObject.SetActive(false);
        }
    }
}
