// Stand-in for the Unity engine's UI, event system and scene modules: the members the game's scripts
// and the example call. A scene is built by the code registered under its name.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> _Builders = new Dictionary<string, Action>();
        static Scene _Active;
        static string _Pending;

        /// <summary>Stand-in only: the code that builds the named scene's objects.</summary>
        public static void Register(string sceneName, Action build) => _Builders[sceneName] = build;

        public static Scene GetActiveScene() => _Active;

        /// <summary>As in the engine, the scene loads at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) => _Pending = sceneName;

        internal static void LoadPending()
        {
            if (_Pending == null)
                return;
            EngineLoop.Clear();
            _Active = new Scene { name = _Pending };
            _Pending = null;
            _Builders[_Active.name]();
        }
    }
}
