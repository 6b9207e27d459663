// Stand-in for the ink runtime's C# API: a small replacement with the members the game calls, handing
// each call on to npm's inkjs (embedded from stubs/node_modules at build time), run in process by Jint.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jint;
using Jint.Native;

namespace Ink.Runtime
{
    public class Story
    {
        public delegate void VariableObserver(string variableName, object newValue);

        const string Glue = @"
function inkValue(s, n, v) { var t = s.variablesState.GetVariableWithName(n); return [v, t ? t.valueType : -9]; }
var ink = {
  get: function (s, n) { return inkValue(s, n, s.variablesState.$(n)); },
  set: function (s, n, v) { s.variablesState.$(n, v); },
  setPath: function (s, n, p) { var P = s.mainContentContainer.path.constructor; s.variablesState.$(n, new P(p)); },
  observe: function (s, n, cb) { s.ObserveVariable(n, function (name, v) { cb(name, inkValue(s, name, v)); }); },
  tags: function (s) { return s.currentTags.slice(); },
  choices: function (s) { return s.currentChoices.map(function (c) { return [c.text, c.index]; }); }
};";

        /// <summary>
        /// One Jint engine, loaded with inkjs by the first Story built, runs every story; the C#
        /// ink runtime runs stories itself, with no script engine.
        /// </summary>
        static Engine _Engine;
        static JsValue _Ink;
        readonly JsValue _Story;

        public VariablesState variablesState { get; }

        public Story(string json)
        {
            if (_Engine == null)
            {
                _Engine = new Engine();
                using (var reader = new StreamReader(typeof(Story).Assembly.GetManifestResourceStream("ink.js")))
                    _Engine.Execute(reader.ReadToEnd());
                _Ink = _Engine.Execute(Glue).Evaluate("ink");
            }
            _Story = _Engine.Construct(_Engine.Evaluate("inkjs.Story"), json);
            variablesState = new VariablesState(this);
        }

        internal JsValue Call(string function, params object[] args)
        {
            var jsArgs = new JsValue[args.Length + 1];
            jsArgs[0] = _Story;
            for (int i = 0; i < args.Length; i++)
                jsArgs[i + 1] = JsValue.FromObject(_Engine, args[i]);
            return _Engine.Invoke(_Ink.Get(function), _Ink, jsArgs);
        }

        // inkjs hands back every number as a double; ink's int values (type 0) reach C# as int.
        internal static object ToClr(JsValue valueAndType)
        {
            var value = valueAndType.Get("0").ToObject();
            if (value is double number)
                return valueAndType.Get("1").AsNumber() == 0 ? (object)(int)number : (float)number;
            return value;
        }

        public bool canContinue => _Story.Get("canContinue").AsBoolean();

        public string Continue() => _Engine.Invoke(_Story.Get("Continue"), _Story, new JsValue[0]).AsString();

        public List<string> currentTags => Call("tags").AsArray().Select(tag => tag.AsString()).ToList();

        public List<Choice> currentChoices => Call("choices").AsArray()
            .Select(c => new Choice { text = c.Get("0").AsString(), index = (int)c.Get("1").AsNumber() }).ToList();

        public void ChooseChoiceIndex(int choiceIdx) => _Engine.Invoke(_Story.Get("ChooseChoiceIndex"), _Story, new JsValue[] { choiceIdx });

        public void ObserveVariable(string variableName, VariableObserver observer)
        {
            System.Action<string, JsValue> callback = (name, valueAndType) => observer(name, ToClr(valueAndType));
            Call("observe", variableName, callback);
        }
    }

    public class VariablesState
    {
        readonly Story _Story;

        internal VariablesState(Story story) => _Story = story;

        public object this[string variableName]
        {
            get => Story.ToClr(_Story.Call("get", variableName));
            set
            {
                if (value is Path path)
                    _Story.Call("setPath", variableName, path.componentsString);
                else
                    _Story.Call("set", variableName, value);
            }
        }
    }

    public class Choice
    {
        public string text;
        public int index;
    }

    public class Path
    {
        public string componentsString { get; }

        public Path(string componentsString) => this.componentsString = componentsString;
    }
}
