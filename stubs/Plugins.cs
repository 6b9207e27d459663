// Stand-ins for the engine plug-ins TextMesh Pro, Cinemachine and Rewired: the members the game's
// scripts and the example call. Rewired's player lets the example hold axes and press buttons.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
        public void SetText(string sourceText) => text = sourceText;
    }
}

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int Priority;
    }
}

namespace Rewired
{
    public class Player
    {
        readonly Dictionary<int, float> _Axes = new Dictionary<int, float>();
        readonly Dictionary<int, int> _PressedOnFrame = new Dictionary<int, int>();

        public float GetAxis(int actionId) => _Axes.TryGetValue(actionId, out var value) ? value : 0f;
        public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId));
        public bool GetButtonDown(int actionId) => _PressedOnFrame.TryGetValue(actionId, out var frame) && frame == Time.frameCount;

        /// <summary>Stand-in only: holds an axis at a value until it is set again.</summary>
        public void SetAxis(int actionId, float value) => _Axes[actionId] = value;

        /// <summary>Stand-in only: the button goes down on the next frame that runs.</summary>
        public void PressButton(int actionId) => _PressedOnFrame[actionId] = Time.frameCount + 1;
    }

    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();

        public class PlayerHelper
        {
            readonly Dictionary<int, Player> _Players = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId) =>
                _Players.TryGetValue(playerId, out var player) ? player : _Players[playerId] = new Player();
        }
    }
}
