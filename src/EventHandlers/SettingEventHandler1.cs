/*
 * Handles the events of a setup page with three check boxes. Run checks every "$type" name in the
 * JSON view state sent by the Sciter page against an allowed set, deserializes it, and calls the
 * method registered in Initialize for the action. Going forward first copies the check box states
 * into fixed positions of CarrierService.RuntimeInstallCommandLine, then lets the base class move
 * on. OnLoad answers the page through the async callback with a serialized EventResult that
 * carries the remembered view state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GenericSetup;
using GenericSetup.DOM;
using GenericSetup.EventHandlers;
using H2OSciter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BT002.EventHandlers
{
    public class SettingEventHandler1: BaseEventHandler
    {
        /// <summary>
        /// Maps each action string sent by the page to its handler. The constructor fills it, so
        /// Run can use it at once; an action with no entry makes Run throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Func<SenderArgs, IViewState, SciterValue, bool>> _actions = null;
        /// <summary>
        /// View state remembered across events. OnGoBack and OnGoNext overwrite it with each
        /// incoming state, while OnLoad sets it only while it is still null.
        /// </summary>
        private ViewState _viewState;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingEventHandler1()
        {
            Initialize();
        }

        public override bool BeforeGoingNextPage(IViewState vs)
        {
            var viewState = (ViewState)vs;
            const string DEFAULT_COMMAND_LINE = "0000000101100000";
            // Starts from whatever the shared command line already holds, so positions written by
            // other pages carry over and only three positions change here.
            var commandLine = CarrierService.RuntimeInstallCommandLine;
            if (string.IsNullOrEmpty(commandLine))
            {
                commandLine = DEFAULT_COMMAND_LINE;
            }
            // Positions count back from the end, so the string needs at least four characters.
            // With the 16-character default, length - 2, length - 4 and length - 3 are indexes 14,
            // 12 and 13. All three are '0' there, so checking only CheckBox1 gives
            // 0000000101100010.
            var runtimeCommandLine = new StringBuilder(commandLine);
            var length = runtimeCommandLine.Length;
            // Each id must exist in Controls and hold a DOMCheckBox; otherwise the lookup or the
            // cast throws before the command line is stored.
            runtimeCommandLine[length - 2] = ((DOMCheckBox)viewState.Controls["CheckBox1"]).Checked ? '1' : '0';
            runtimeCommandLine[length - 4] = ((DOMCheckBox)viewState.Controls["CheckBox2"]).Checked ? '1' : '0';
            runtimeCommandLine[length - 3] = ((DOMCheckBox)viewState.Controls["CheckBox3"]).Checked ? '1' : '0';
            CarrierService.RuntimeInstallCommandLine = runtimeCommandLine.ToString();
            return base.BeforeGoingNextPage(vs);
        }


        #region IBaseEventHandler
        /// <summary>
        /// イベントハンドラ初期化
        /// </summary>
        public void Initialize()
        {
            _actions = new Dictionary<string, Func<SenderArgs, IViewState, SciterValue, bool>>()
            {
                { "LOAD", OnLoad },
                { "GO_BACK", OnGoBack },
                { "GO_NEXT", OnGoNext },
                { "ACCEPT", OnAccept},                      // [OK]
                { "CLOSE_REQUEST", OnCloseRequest },        // [x]
                { "CLOSE_CANCELED", OnCloseCanceled },      // [x]
                { "CLOSE", OnClose },
            };
        }

        /// <summary>
        /// [<]
        /// </summary>
        /// <param name="senderArgs"></param>
        /// <param name="vs"></param>
        /// <param name="asyncSenderCallback"></param>
        /// <returns></returns>
        public override bool OnGoBack(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            _viewState = (ViewState)vs;
            return base.GoBack(senderArgs, vs, asyncSenderCallback);
        }

        /// <summary>
        /// [>]
        /// </summary>
        /// <param name="senderArgs"></param>
        /// <param name="vs"></param>
        /// <param name="asyncSenderCallback"></param>
        /// <returns></returns>
        public override bool OnGoNext(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            _viewState = (ViewState)vs;
            // Writes the check box states into the command line before the base class changes
            // page. The boolean it returns is not used.
            BeforeGoingNextPage(vs);
            return base.GoNext(senderArgs, vs, asyncSenderCallback);
        }

        /// <summary>
        /// open event
        /// </summary>
        /// <param name="senderArgs"></param>
        /// <param name="vs"></param>
        /// <param name="asyncSenderCallback"></param>
        /// <returns></returns>
        public override bool OnLoad(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            var viewState = (ViewState)vs;
            // Only a load with nothing stored takes the incoming state; a null incoming state
            // leaves an empty ViewState. Later loads keep the stored state and ignore vs.
            if (_viewState == null)
            {
                _viewState = new ViewState();
                if (viewState != null)
                {
                    _viewState = viewState;
                }
            }
            // The lambda reads _viewState when it runs, not when it is handed to InvokePost.
            CustomSciterHost.InvokePost(() =>
            {
                var result = new EventResult()
                {
                    Succeed = true,
                    ViewState = _viewState
                };
                asyncSenderCallback.Call(new SciterValue(JsonConvert.SerializeObject(result)));
            });
            return base.OnLoad(senderArgs, vs, asyncSenderCallback);
        }
        /// <summary>
        /// HTMLイベントハンドラ実行
        /// </summary>
        /// <param name="senderArgs"></param>
        /// <param name="viewState"></param>
        /// <param name="asyncSenderCallback"></param>
        /// <returns></returns>
        public override bool Run(SenderArgs senderArgs, string viewState, SciterValue asyncSenderCallback)
        {
            ViewState vs = null;
            if (!string.IsNullOrEmpty(viewState))
            {
                // Runs before deserialization because TypeNameHandling.All lets each "$type" in
                // the JSON pick the .NET type that gets created.
                EnsureViewStateTypes(viewState);
                var jsonSettings = new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.All,
                };
                vs = JsonConvert.DeserializeObject<ViewState>(viewState, jsonSettings);
            }
            return _actions[senderArgs.Action](senderArgs, vs, asyncSenderCallback);
        }
        #endregion

        /// <summary>
        /// Walks the whole JSON tree, root included, and checks every property named "$type". A
        /// non-string value, or a name Type.GetType cannot resolve, gives a null type and is
        /// rejected with JsonSerializationException. JSON whose root is a bare value, such as a
        /// number, has no properties and returns unchecked.
        /// </summary>
        internal static void EnsureViewStateTypes(string json)
        {
            var container = JToken.Parse(json) as JContainer;
            if (container == null)
            {
                return;
            }
            foreach (var property in container.DescendantsAndSelf().OfType<JProperty>())
            {
                if (property.Name != "$type")
                {
                    continue;
                }
                var typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
                var type = typeName == null ? null : Type.GetType(typeName, false);
                if (!IsViewStateType(type))
                {
                    throw new JsonSerializationException("Type specified in JSON '" + typeName + "' is not allowed in the view state.");
                }
            }
        }

        /// <summary>
        /// Judges a type recursively. Arrays go by their element type. Generic types need an
        /// allowed definition and all arguments allowed. Other types must be primitive, string, or
        /// come from IDOMBase's or this program's assembly. For example, int[] and
        /// Dictionary&lt;string, int&gt; pass, while decimal fails because it is not primitive.
        /// </summary>
        private static bool IsViewStateType(Type type)
        {
            if (type == null)
            {
                return false;
            }
            if (type.IsArray)
            {
                return IsViewStateType(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                var collections = typeof(Dictionary<,>);
                var definitionAllowed = definition.Assembly == typeof(IDOMBase).Assembly
                    || definition.Assembly == typeof(ViewState).Assembly
                    || (definition.Assembly == collections.Assembly && definition.Namespace == collections.Namespace);
                return definitionAllowed && type.GetGenericArguments().All(IsViewStateType);
            }
            return type.IsPrimitive
                || type == typeof(string)
                || type.Assembly == typeof(IDOMBase).Assembly
                || type.Assembly == typeof(ViewState).Assembly;
        }

        /// <summary>
        /// 自ビューの状態
        /// </summary>
        public class ViewState: IViewState
        {
            /// <summary>
            /// コントロール集合
            /// キー：コントロールID
            /// バリュー：コントロールオブジェクト
            /// </summary>
            public Dictionary<string, IDOMBase> Controls;      // Web側のクラスと型を共有するために
            /// <summary>
            /// A ViewState made by new, or by the deserializer from JSON without a Controls entry,
            /// starts with an empty dictionary rather than null.
            /// </summary>
            public ViewState()
            {
                Controls = new Dictionary<string, IDOMBase>();
            }
        }
    }
}
