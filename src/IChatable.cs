namespace PELTAVAN
{
    /// <summary>
    /// Something with its own chat bubble and camera focus.
    /// </summary>
    public interface IChatable
    {
        void OpenChatBox(string text, System.Action typingCompleteCallback);
        void SetFocus(bool focusSet);
        void CloseChatBox();
    }
}
