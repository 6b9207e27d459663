using UnityEngine;

namespace PELTAVAN
{
    /// <summary>
    /// Hands out the Rewired player that reads the hero's input.
    /// </summary>
    public class MyInputManager : MonoBehaviour
    {
        public static MyInputManager Instance { get; private set; }

        public Rewired.Player Player { get; private set; }

        private void Awake()
        {
            Instance = this;
            Player = Rewired.ReInput.players.GetPlayer(0);
        }
    }
}
