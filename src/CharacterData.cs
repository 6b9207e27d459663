/*
 * Display name and sprite for one character, found by ID in GameManager.GetCharacterData.
 */
using UnityEngine;

namespace PELTAVAN
{
    [System.Serializable]
    public class CharacterData
    {
        public InkTags ID;
        public Sprite CharacterSprite;
        public string Name;
    }
}
