using Ink.Runtime;
using System;
using TMPro;
using UnityEngine;

namespace PELTAVAN
{
    /// <summary>
    /// One ink choice in the chat bubble; its button hands the choice to the callback.
    /// </summary>
    public class ChoiceButton : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _ChoiceText;

        Choice _Choice;
        public Action<Choice> ChoiceSelectedCallback;

        public void InitializeChoice(Choice choice)
        {
            _Choice = choice;
            _ChoiceText.SetText(choice.text);
        }

        public void ChoicePressed()
        {
            ChoiceSelectedCallback?.Invoke(_Choice);
        }
    }
}
