/*
 * Name, description and sprite for one item, found by ID in GameManager.GetItemData.
 */
using UnityEngine;

namespace PELTAVAN
{
    [System.Serializable]
    public class ItemData
    {
        public InkTags ID;
        public Sprite ItemSprite;
        public string ItemName;
        public string ItemDescription;
    }
}
