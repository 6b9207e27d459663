/*
 * Runs one character's ink dialogue and relays its lines to the shared chat UI. Interact stores a
 * completion callback, builds a fresh Story from the assigned JSON asset and seeds it with
 * GameManager flags and inventory. It then starts RefreshViewProcess, which shows each line, waits
 * for typing to finish and for a continue press, and at a choice point hands the choices to
 * UISystem. ChoiceSelected feeds the pick back and restarts the coroutine. This repeats until no
 * lines or choices remain, when the box closes and the stored callback runs.
 */
using Cinemachine;
using Ink.Runtime;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PELTAVAN
{
    public class NPC : MonoBehaviour, IChatable
    {
        public InkTags ID;
        [SerializeField] TextAsset inkJSONAsset;
        /// <summary>
        /// The item this NPC holds. It is swapped with the player's inventory through the ink
        /// variable named after ID plus "Inv".
        /// </summary>
        public InkTags CurrentInventoryItem;
        [Space(6)]
        [SerializeField] SpriteRenderer _SprRend;
        [SerializeField] CircleCollider2D _Collider;

        private Story _Story;

        [Space(6)]
        [SerializeField] GameObject _ChatBubbleParent;
        [SerializeField] Animator _ChatAnim;
        [SerializeField] UITextTyper _ChatText;

        [Space(6)]
        [SerializeField] GameObject _Highlight;

        [SerializeField] CinemachineVirtualCamera _ActionCamera;

        [Space(6)]
        [SerializeField] bool DEBUG_ShowTags;

        /// <summary>
        /// Replaced on every Interact and invoked only when the dialogue ends without choices.
        /// </summary>
        System.Action _StoryComplete;

        public bool ShowDebugs;

        private void Start()
        {
            GameManager.Instance.AddNPC(this);
        }

        private void Update()
        {
        }

        public void EnterTriggerZone()
        {
            _Highlight.SetActive(true);
        }

        public void ExitTriggerZone()
        {
            _Highlight.SetActive(false);
        }

        public void LoadNewStory(TextAsset newInkJSONAsset)
        {
            // Only swaps the asset reference. The new story is built on the next Interact, so a
            // running dialogue keeps its current Story.
            inkJSONAsset = newInkJSONAsset;
        }

        public bool Interact(System.Action completeCallback = null)
        {
            _StoryComplete = completeCallback;
            if (LoadStory(inkJSONAsset))
            {
                StartCoroutine(RefreshViewProcess());
            }
            // Returns false on both paths, including after the dialogue has started.
            return false;
        }

        public bool LoadStory(TextAsset asset)
        {
            if (asset == null)
            {
                Debug.LogError("Invalid ink story asset");
                return false;
            }

            // A new Story each time discards all ink state from earlier talks with this NPC. State
            // survives between talks only through the GameManager flags pushed back in below.
            _Story = new Story(asset.text);

            _Story.SetGlobalNPCVariables();
            SetInventory();

            
            return true;
        }

        private void SetInventory()
        {
            _Story.variablesState["HeroInv1"] = GameManager.Instance.CurrentPlayer.PlayerInventory[0].ToString();
            _Story.variablesState["HeroInv2"] = GameManager.Instance.CurrentPlayer.PlayerInventory[1].ToString();
            _Story.variablesState["HeroInv3"] = GameManager.Instance.CurrentPlayer.PlayerInventory[2].ToString();

            string npcName = ID.ToString() + "Inv";
            _Story.variablesState[npcName] = CurrentInventoryItem.ToString();

            // Swaps items when ink changes this NPC's variable. If the NPC holds X and ink sets
            // the variable to "Y", the player loses Y, gains X, and the NPC then holds Y. A
            // missing Y or an already-held X leaves the player's list unchanged for that step.
            _Story.ObserveVariable(npcName, delegate (string arg, object value)
            {
                var newItem = Helper.GetTag((string)value);
                Debug.Log("New Item " + newItem.ToString());
                if (CurrentInventoryItem != newItem)
                {
                    GameManager.Instance.CurrentPlayer.RemoveFromInventory(newItem);
                    GameManager.Instance.CurrentPlayer.AddToInventory(CurrentInventoryItem);

                    CurrentInventoryItem = newItem;
                }
            });
        }

        IEnumerator RefreshViewProcess()
        {
            // Continue returns one line per call while ink still has text. ResetChat runs before
            // each line so the previous one is cleared.
            while (_Story.canContinue)
            {
                UISystem.Instance.ResetChat();

                // Use ink to progress story
                var text = _Story.Continue();
                text = text.Trim();
                var tags = _Story.currentTags;

                if (DEBUG_ShowTags)
                {
                    var debugString = "Current Tags: ";
                    foreach (var tag in tags)
                    {
                        debugString += ", " + tag;
                    }
                    Debug.Log(debugString);
                }

                // OpenBox's callback flips this flag. If that callback never runs, the coroutine
                // waits below indefinitely.
                bool waitingForTyping = true;
                UISystem.Instance.OpenBox(text, tags, delegate ()
                {
                    waitingForTyping = false;
                });

                while (waitingForTyping)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(0.1f);

                // GetButtonDown is true only on the frame the button goes down, so this loop waits
                // for a fresh press after the pause; a button that is merely held does not count.
                bool inputDown = false;
                while (!inputDown)
                {
                    if (MyInputManager.Instance.Player.GetButtonDown((int)InputActions.DialogContinue))
                    {
                        inputDown = true;
                    }
                    yield return null;
                }

                yield return new WaitForSeconds(0.1f);
            }

            // Ink stops continuing at a choice point. If choices exist, the coroutine ends here
            // and ChoiceSelected resumes the dialogue; otherwise the conversation is over.
            if (_Story.currentChoices.Count > 0)
            {
                UISystem.Instance.AddChoice(_Story.currentChoices, ChoiceSelected);
                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                Debug.Log("Exit");
                UISystem.Instance.CloseBox();
                _StoryComplete?.Invoke();
                Debug.Log("**************** Story Complete *****************");
            }
        }

        public void ChoiceSelected(Choice choice)
        {
            if (choice == null)
            {
                Debug.LogError("Null choice selected.");
                return;
            }
            Debug.Log("Gam " + gameObject.name);
            if (_Story == null)
            {
                Debug.LogError("null story");
                return;
            }

            // Ink needs a choice before it can continue again, so the index is set before the
            // coroutine restarts.
            _Story.ChooseChoiceIndex(choice.index);
            StartCoroutine(RefreshViewProcess());
        }

        public void OpenChatBox(string text, System.Action typingCompleteCallback)
        {
            _ChatText.SetText(text);
            _ChatAnim.SetTrigger("Open");
            _ChatText.StartTyping(typingCompleteCallback);
        }

        public void SetFocus(bool focusSet)
        {
            // Priority 10 lets this virtual camera win over any camera with a lower priority; 0
            // gives up that lead.
            _ActionCamera.Priority = focusSet ? 10 : 0;
        }

        public void CloseChatBox()
        {
            _ChatAnim.SetTrigger("Close");
        }
    }
}
