/*
 * Moves the hero from input, tracks the nearest NPC in range and starts dialogue with it. Each
 * frame, UpdateMovement reads the move axis, raycasts against the environment mask and moves only
 * if nothing is hit, then checks the interact button. Trigger enter and exit keep a list of NPCs
 * in range and re-pick the nearest, which gets highlighted. Interacting turns controls and the
 * inventory UI off until the NPC's dialogue calls back. The callback then either restores them or
 * starts the outro when GameManager.EndGame is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

namespace PELTAVAN
{
    public class Player : MonoBehaviour, IChatable
    {
        public float PlayerSpeed = 1f;
        /// <summary>
        /// Set false in Awake and stays false until something else enables it. While false,
        /// UpdateMovement skips both movement and interaction.
        /// </summary>
        public bool ControlsActive;

        [Space(6)]
        [SerializeField] SpriteRenderer _SprRend;

        [SerializeField] GameObject _ChatBubbleParent;
        [SerializeField] Animator _ChatAnim;
        [SerializeField] UITextTyper _ChatText;
        [SerializeField] Rigidbody2D _Rigidbody;
        [SerializeField] Animator _HeroAnimator;

        NPC _CloseNPC;
        List<NPC> _ClosestNPCList = new List<NPC>();

        /// <summary>
        /// Dialogue setup reads entries 0 to 2 directly, so the list needs at least three items
        /// whenever a story loads. AddToInventory and RemoveFromInventory keep the entries unique.
        /// </summary>
        public List<InkTags> PlayerInventory = new List<InkTags>();

        Rewired.Player _PlayerControl;

        public LayerMask _EnviroLayerMask;

        public Vector3 StartingPosition;
        private void Awake()
        {
            ControlsActive = false;
        }

        // Start is called before the first frame update
        void Start()
        {
            _PlayerControl = MyInputManager.Instance.Player;
            StartingPosition = transform.position;
        }

        // Update is called once per frame
        void Update()
        {
            UpdateMovement();
        }

        void UpdateMovement()
        {
            if(!ControlsActive)
            {
                _HeroAnimator.SetBool( "IsWalking",false );
                return;
            }
            
            // The input player may not exist yet at Start, so it is fetched again here and this
            // frame is skipped.
            if(_PlayerControl == null)
            {
                _PlayerControl = MyInputManager.Instance.Player;
                return;
			}

            var dir = (Vector3)_PlayerControl.GetAxis2D( (int)InputActions.MoveX,(int)InputActions.MoveY );

            if(dir != Vector3.zero)
            {
                dir.z = 0;
                // With speed 1 and a 0.02 s frame, the step is 0.02 and the ray is 0.52 long, so
                // the hero stops about half a unit before a wall on the environment mask. The step
                // length also scales with the axis vector's length.
                var dist = PlayerSpeed * Time.deltaTime;

                // Check for collision
                if(!Physics2D.Raycast( transform.position, dir, dist + 0.5f, _EnviroLayerMask ))
				{
                    transform.Translate( dir * dist );
                    _HeroAnimator.SetBool( "IsWalking",true );

                    // Flipx if right
                    if ( Mathf.Abs(dir.x) > 0.1f ) {
						// Horizontal input below 0.1 keeps the current facing. flipX is set true
						// when moving right.
						_SprRend.flipX = dir.x > 0.1f;
					}
				}
				else
				{
                    // Blocked, not walking, they are idle
                    _HeroAnimator.SetBool( "IsWalking", false );
                }
			}
            else
            {
                // Not moving, not walking, they are idle
                _HeroAnimator.SetBool( "IsWalking",false );
            }

            if(_PlayerControl.GetButtonDown((int)InputActions.Interact))
            {
                Interact();
            }
        }

        #region Inventory
        /// <summary>
        /// Duplicates are ignored, and the UI refreshes only when the list actually changes.
        /// RemoveFromInventory follows the same rule.
        /// </summary>
        public void AddToInventory(InkTags inventoryItem)
        {
            if(!PlayerInventory.Contains(inventoryItem))
            {
                PlayerInventory.Add(inventoryItem);
                UpdateInventoryUI();
            }
        }
        public void RemoveFromInventory(InkTags inventoryItem)
        {
            if (PlayerInventory.Contains(inventoryItem))
            {
                PlayerInventory.Remove(inventoryItem);
                UpdateInventoryUI();
            }
        }

        public void UpdateInventoryUI()
        {
            GameManager.Instance.UI.UpdateInventoryList();
        }
        #endregion

        #region Triggers
        void Interact()
        {
            if(_CloseNPC != null)
            {
                ControlsActive = false;
                GameManager.Instance.UI.SetInventoryActive(false);
                // Controls stay off until this callback runs, and NPC invokes it only when the
                // dialogue ends without choices.
                _CloseNPC.Interact(completeCallback: delegate ()
                {
                    if(GameManager.Instance.EndGame)
                    {
                        GameManager.Instance.StartOutro();
                    }
                    else
                    {
                        GameManager.Instance.UI.SetInventoryActive(true);
                        ControlsActive = true;
                    }
                });

                return;
            }
        }

        public void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("NPC"))
            {
                var npc = collision.gameObject.GetComponent<NPC>();
                if(npc != null)
                {
                    // This guard keeps an NPC from being listed twice if its trigger is entered
                    // again.
                    if(!_ClosestNPCList.Contains(npc))
                    {
                        _ClosestNPCList.Add(npc);
                    }
                    
                    TargetClosestNPC();
                }
            }
        }

        public void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.CompareTag("NPC"))
            {
                var npc = collision.gameObject.GetComponent<NPC>();
                if (npc != null)
                {
					// The highlight is turned off here because, when the list becomes empty,
					// TargetClosestNPC clears the target without turning its highlight off.
					if(npc == _CloseNPC)
					{
						_CloseNPC.ExitTriggerZone();
					}
					
					_ClosestNPCList.Remove(npc);
					TargetClosestNPC();
				}
            }
        }

        /// <summary>
        /// The nearest NPC is chosen only on trigger enter or exit, not every frame, so moving
        /// within range does not switch targets. When distances are equal, the earlier-listed NPC
        /// wins because the comparison is strict.
        /// </summary>
        void TargetClosestNPC()
        {
            if(_ClosestNPCList.Count > 0)
            {
                NPC closestNPC = null;
                float smallestDist = Mathf.Infinity;
                foreach (var npc in _ClosestNPCList)
                {
                    float dist = Vector2.Distance(npc.transform.position, transform.position);
                    if(dist < smallestDist)
                    {
                        smallestDist = dist;
                        closestNPC = npc;
                    }
                }

                if(closestNPC != _CloseNPC && _CloseNPC != null)
                {
                    _CloseNPC.ExitTriggerZone();
                }

                _CloseNPC = closestNPC;
                // This runs even when the target is unchanged, which just sets the highlight
                // active again.
                _CloseNPC.EnterTriggerZone();
                return;
            }

            _CloseNPC = null;
        }
        #endregion

        public void OpenChatBox(string text, System.Action typingCompleteCallback)
        {
            _ChatText.SetText(text);
            _ChatAnim.SetTrigger("Open");
            _ChatText.StartTyping(typingCompleteCallback);
        }

        /// <summary>
        /// Left empty, so a focus request has no effect on the player.
        /// </summary>
        public void SetFocus(bool focusSet)
        {
        }

        public void CloseChatBox()
        {
            _ChatAnim.SetTrigger("Close");
        }
    }
}
