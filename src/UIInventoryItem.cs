/*
 * Shows one inventory slot and, when the slot is used, plays that item's dialogue from the items
 * ink story. InitializeItem fills the sprite and texts from GameManager item data, and pointer
 * enter and exit show or hide the description, highlight and use button. ActivateInventoryItem
 * locks player controls and starts RefreshViewProcess, which hands each story line to the player's
 * chat box and waits for typing to finish and a continue press before the next line. Its
 * completion callback then unlocks controls.
 */
using Ink.Runtime;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace PELTAVAN
{


    public class UIInventoryItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set only once item data is found, so a tag with no data leaves the slot's earlier ID and
        /// visuals in place.
        /// </summary>
        public InkTags CurrentItemID;
        [SerializeField]
        Image _InventoryImage;
        [SerializeField]
        RectTransform _DescriptionBox;
        [SerializeField]
        TextMeshProUGUI _ItemNameText;
        [SerializeField]
        TextMeshProUGUI _DescriptionText;

        [SerializeField]
        RectTransform _Highlight;
        [SerializeField]
        RectTransform _UseButton;

        /// <summary>
        /// True while the item's dialogue runs; OnPointerEnter checks it so the use button cannot
        /// reappear mid-sequence.
        /// </summary>
        bool _RunningSequence;


        public void InitializeItem(InkTags inkTag)
        {
            var dataItem = GameManager.Instance.GetItemData(inkTag);

            // With no data the slot is left unchanged rather than partly filled.
            if (dataItem == null)
                return;


            CurrentItemID = inkTag;
            _InventoryImage.sprite = dataItem.ItemSprite;
            _ItemNameText.SetText(dataItem.ItemName);
            _DescriptionText.SetText(dataItem.ItemDescription);
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_RunningSequence)
                return;

            _DescriptionBox.gameObject.SetActive(true);
            _Highlight.gameObject.SetActive(true);
            _UseButton.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _DescriptionBox.gameObject.SetActive(false);
            _Highlight.gameObject.SetActive(false);
            _UseButton.gameObject.SetActive(false);
        }

        public void ActivateInventoryItem()
        {
            GameManager.Instance.ClickSource.Play();
            _UseButton.gameObject.SetActive(false);
            _RunningSequence = true;
            GameManager.Instance.CurrentPlayer.ControlsActive = false;
            // The callback runs after the last story line has closed, so EnergyDrink is swapped
            // for SoiledShirt only once its dialogue ends.
            StartCoroutine(RefreshViewProcess(() =>
            {
                if(CurrentItemID == InkTags.EnergyDrink)
                {
                    GameManager.Instance.CurrentPlayer.RemoveFromInventory(CurrentItemID);
                    GameManager.Instance.CurrentPlayer.AddToInventory(InkTags.SoiledShirt);
                }

                _RunningSequence = false;
                GameManager.Instance.CurrentPlayer.ControlsActive = true;
            }));
        }


        IEnumerator RefreshViewProcess(Action onComplete)
        {
            // A new Story is built on each use, so no story state carries over between uses.
            var story = new Story(GameManager.Instance.ItemsInk.text);
            // The divert target is a Path named by the enum member's name, for example
            // "EnergyDrink", so renaming a member changes the path the ink text receives.
            story.variablesState["DIVERT"] = new Path(CurrentItemID.ToString());
            while (story.canContinue)
            {
                string text = story.Continue();
                text = text.Trim();

                bool waitingForTyping = true;
                GameManager.Instance.CurrentPlayer.OpenChatBox(text, () =>
                {
                    waitingForTyping = false;
                });

                // Waits for the typing callback first, so DialogContinue cannot dismiss a line that is
                // still being typed.
                while (waitingForTyping)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(.1f);

                // GetButtonDown is true only on the frame of the press, so this polls once per
                // frame until a fresh press arrives.
                bool inputDown = false;
                while(inputDown == false)
                {
                    if (MyInputManager.Instance.Player.GetButtonDown((int)InputActions.DialogContinue))
                        inputDown = true;

                    yield return null;
                }

                yield return new WaitForSeconds(.1f);

                GameManager.Instance.CurrentPlayer.CloseChatBox();
                // Pause after closing, before the next line opens or the callback runs.
                yield return new WaitForSeconds(.3f);

            }

            onComplete?.Invoke();
        }
    }
}
