/*
 * Runs a setup page with five check boxes, following the same event flow as SettingEventHandler1.
 * Run validates the "$type" names in the incoming JSON, deserializes the view state and calls the
 * method registered for the action. Going forward, the check boxes overwrite six positions of
 * CarrierService.RuntimeInstallCommandLine, counted from the end of the string. Both handlers read
 * that shared string and write it back. With 16 characters their positions do not overlap: this
 * one writes indexes 0, 1, 2, 5, 10 and 11, the other 12, 13 and 14.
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
    /// <summary>
    /// Only load, back, next and Run are overridden; the accept and close actions in the table go
    /// to the inherited methods.
    /// </summary>
    public class SettingEventHandler2: BaseEventHandler
    {

        /// <summary>
        /// Action name to handler table that Run indexes. It is built in the constructor, and an
        /// unknown action throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Func<SenderArgs, IViewState, SciterValue, bool>> _actions = null;
        /// <summary>
        /// Last view state seen by back, next or the first load; it is what OnLoad sends to the
        /// page.
        /// </summary>
        private ViewState _viewState;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingEventHandler2()
        {
            Initialize();
        }

        public override bool BeforeGoingNextPage(IViewState vs)
        {
            // A null state, as Run passes for empty JSON, fails at the first Controls lookup with
            // NullReferenceException.
            var viewState = (ViewState)vs;
            const string DEFAULT_COMMAND_LINE = "0000000101100000";
            // An empty or null stored value falls back to the default. Otherwise the stored value
            // is edited in place, which keeps positions other pages wrote.
            var commandLine = CarrierService.RuntimeInstallCommandLine;
            if (string.IsNullOrEmpty(commandLine))
            {
                commandLine = DEFAULT_COMMAND_LINE;
            }
            // The string needs at least 16 characters because of length - 16. With the default,
            // the targets are indexes 2, 5, 11, 0, 1 and 10. Only index 10 starts as '1', so with
            // every box unchecked the result is 0000000101000000.
            var runtimeCommandLine = new StringBuilder(commandLine);
            var length = runtimeCommandLine.Length;
            runtimeCommandLine[length - 14] = ((DOMCheckBox)viewState.Controls["CheckBox1"]).Checked ? '1' : '0';
            runtimeCommandLine[length - 11] = ((DOMCheckBox)viewState.Controls["CheckBox2"]).Checked ? '1' : '0';
            runtimeCommandLine[length - 5] = ((DOMCheckBox)viewState.Controls["CheckBox3"]).Checked ? '1' : '0';
            // CheckBox3 is written twice, to length - 5 and length - 16, so those two positions
            // always end up equal.
            runtimeCommandLine[length - 16] = ((DOMCheckBox)viewState.Controls["CheckBox3"]).Checked ? '1' : '0';
            runtimeCommandLine[length - 15] = ((DOMCheckBox)viewState.Controls["CheckBox4"]).Checked ? '1' : '0';
            // A missing id or a control that is not a DOMCheckBox throws here, before the new
            // string is stored.
            runtimeCommandLine[length - 6] = ((DOMCheckBox)viewState.Controls["CheckBox5"]).Checked ? '1' : '0';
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
            // Remembering the state here means a later OnLoad on this instance, which keeps
            // _viewState once set, returns what the page held when it left.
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
            // Must run before base.GoNext so the command line is updated before the page changes.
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
            // The incoming state is used only when nothing is stored yet; a null one gives an
            // empty ViewState.
            if (_viewState == null)
            {
                _viewState = new ViewState();
                if (viewState != null)
                {
                    _viewState = viewState;
                }
            }
            // The callback gets Succeed set to true and the state as JSON. The lambda captures
            // this, so it sends _viewState as it is when the lambda runs.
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
            // Null or empty JSON skips validation and deserialization, and the handler receives a
            // null state.
            if (!string.IsNullOrEmpty(viewState))
            {
                // Any disallowed "$type" throws JsonSerializationException here, so
                // deserialization never starts.
                EnsureViewStateTypes(viewState);
                var jsonSettings = new JsonSerializerSettings() {
                    TypeNameHandling = TypeNameHandling.All,
                };
                vs = JsonConvert.DeserializeObject<ViewState>(viewState, jsonSettings);
            }
            return _actions[senderArgs.Action](senderArgs, vs, asyncSenderCallback);
        }
        #endregion

        internal static void EnsureViewStateTypes(string json)
        {
            // Only objects and arrays are checked. The cast yields null for a bare value, which
            // returns without error.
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
        /// Returns false for null, so unresolvable names fail. Arrays recurse on their element
        /// type, and generics need both definition and every argument allowed.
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
                // A definition passes when it comes from the IDOMBase or ViewState assembly, or
                // shares both assembly and namespace with Dictionary<,>.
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
            /// The dictionary exists from construction, so a deserialized state with no Controls
            /// entry still has an empty one.
            /// </summary>
            public ViewState()
            {
                Controls = new Dictionary<string, IDOMBase>();
            }
        }
    }
}
