using System;
using TMPro;
using UnityEngine;

namespace PELTAVAN
{
    /// <summary>
    /// Types a line into its text over frames and calls back once the whole line shows. A
    /// DialogContinue press while typing shows the rest at once.
    /// </summary>
    public class UITextTyper : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _Text;
        public float CharactersPerSecond = 40f;

        string _FullText = "";
        float _TypedCharacters;
        Action _TypingComplete;
        bool _Typing;

        public void SetText(string text)
        {
            _FullText = text;
            _Text.SetText("");
        }

        public void StartTyping(Action typingComplete)
        {
            _TypingComplete = typingComplete;
            _TypedCharacters = 0;
            _Typing = true;
        }

        public void Clear()
        {
            _Typing = false;
            SetText("");
        }

        private void Update()
        {
            if (!_Typing)
                return;

            _TypedCharacters += CharactersPerSecond * Time.deltaTime;
            if (MyInputManager.Instance.Player.GetButtonDown((int)InputActions.DialogContinue))
                _TypedCharacters = _FullText.Length;

            int shown = Math.Min(_FullText.Length, (int)_TypedCharacters);
            _Text.SetText(_FullText.Substring(0, shown));
            if (shown == _FullText.Length)
            {
                _Typing = false;
                _TypingComplete?.Invoke();
            }
        }
    }
}
