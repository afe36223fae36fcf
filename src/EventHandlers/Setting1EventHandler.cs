/*
 * Handles one wizard page's events. Run turns the JSON view state from the front end into a
 * ViewState and dispatches on the sender's action name through the _actions table. OnLoad caches
 * the page state in _viewState on first load and returns it to the front end through the async
 * callback. OnGoBack and OnGoNext overwrite that cache with the state the page sends. On GoNext,
 * BeforeGoingNextPage writes three checkbox states as '1' or '0' into fixed positions near the end
 * of the carrier's runtime install command line, before the base navigation runs.
 */
using GenericSetup.BundleResource.FoodDrinkDiscount;
using GenericSetup.EventHandlers;
using GenericSetup;
using GenericSetup.DOM;
using H2OSciter;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace BT002.EventHandlers
{
    internal class Setting1EventHandler : BaseEventHandler
    {
        #region Properties
        /// <summary>
        /// Page state kept across events. It is null until the first Init, after which OnLoad
        /// reuses it instead of rebuilding it.
        /// </summary>
        ViewState _viewState;
        /// <summary>
        /// Maps each front-end action name to its handler and is filled once in Initialize.
        /// </summary>
        Dictionary<string, Func<SenderArgs, IViewState, SciterValue, bool>> _actions;
        #endregion

        #region Constructor
        public Setting1EventHandler()
        {
            Initialize();
        }
        private void Initialize()
        {
            // Only these six action names are handled, and Run throws KeyNotFoundException for any
            // other name.
            _actions = new Dictionary<string, Func<SenderArgs, IViewState, SciterValue, bool>>()
            {
                { EventResult.EventActionName.Init, OnLoad },
                { EventResult.EventActionName.GoBack, OnGoBack },
                { EventResult.EventActionName.GoNext, OnGoNext },
                { EventResult.EventActionName.CloseRequest, OnCloseRequest },
                { EventResult.EventActionName.CloseCanceled, OnCloseCanceled },
                { EventResult.EventActionName.CloseCompleted, OnClose }
            };
        }
        #endregion

        public override bool Run(SenderArgs senderArgs, string viewState, SciterValue asyncSenderCallback)
        {
            #region Deserialize To ViewState
            // A null or empty string leaves vs null, and the chosen handler receives that null.
            ViewState vs = null;
            if (!string.IsNullOrEmpty(viewState))
            {
                // Runs on the raw JSON before it is deserialized.
                SettingEventHandler1.EnsureViewStateTypes(viewState);
                // TypeNameHandling.Auto honours type names present in the JSON. This lets the
                // IDOMBase values in Controls come back as concrete types such as the DOMCheckBox
                // that BeforeGoingNextPage casts to.
                var settings = new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                };
                vs = JsonConvert.DeserializeObject<ViewState>(viewState, settings);
            }
            #endregion

            return _actions[senderArgs.Action].Invoke(senderArgs, vs, asyncSenderCallback);
        }

        public override bool OnLoad(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            ViewState viewState = (ViewState)vs;

            #region Initialize ask-controls-value from wizard's bundle resource
            // Only the first Init builds the state. Later Inits send back whatever OnGoBack or
            // OnGoNext last stored, so choices survive a return to the page.
            if (_viewState == null)
            {
                _viewState = new ViewState();
                if (viewState != null)
                {
                    _viewState = (ViewState)ReplaceControlsValueWithBundleResource(viewState);
                }
            }
            #endregion

            #region Response to front-end
            // The reply is built inside the posted delegate, so it serializes _viewState as it
            // stands when the delegate runs.
            CustomSciterHost.InvokePost(() =>
            {
                var eventResult = new EventResult()
                {
                    Succeed = true,
                    ViewState = _viewState
                };
                asyncSenderCallback.Call(new SciterValue(JsonConvert.SerializeObject(eventResult)));
            });
            #endregion

            return base.OnLoad(senderArgs, vs, asyncSenderCallback);
        }

        public override bool OnGoBack(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            // Stores the page's current state so that a later Init returns it.
            _viewState = (ViewState)vs;

            return GoBack(senderArgs, vs, asyncSenderCallback);
        }

        public override bool OnGoNext(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            _viewState = (ViewState)vs;

            // Must come before GoNext so the command line is updated before navigation, and its
            // return value is ignored.
            BeforeGoingNextPage(vs);

            return GoNext(senderArgs, vs, asyncSenderCallback);
        }

        public override bool BeforeGoingNextPage(IViewState vs)
        {
            ViewState viewState = (ViewState)vs;

            // An existing command line is edited as it is, and the bundle resource supplies the
            // template only when none is set.
            var cmd = CarrierService.CarrierConfiguration.RuntimeInstallCommandLine;
            if (string.IsNullOrEmpty(cmd))
            {
                cmd = FoodDrinkResource.LCASetup;
            }

            StringBuilder sbCommandLine = new StringBuilder(cmd);
            // Offsets count back from the end, so the string needs at least four characters or the
            // StringBuilder indexer throws. For example, with length 20, Chief_test sets index 18,
            // POSDemo index 17 and PCmedium index 16, and the last character stays untouched.
            var pos = sbCommandLine.Length;
            // vs must not be null, and each named control must exist in Controls and be a
            // DOMCheckBox. Otherwise a NullReferenceException, KeyNotFoundException or
            // InvalidCastException is thrown.
            sbCommandLine[pos - 2] = ((DOMCheckBox)viewState.Controls["cb_RtiRadioButtonValue_Chief_test"]).Checked ? '1' : '0';
            sbCommandLine[pos - 4] = ((DOMCheckBox)viewState.Controls["cb_RtiRadioButtonValue_PCmedium"]).Checked ? '1' : '0';
            sbCommandLine[pos - 3] = ((DOMCheckBox)viewState.Controls["cb_RtiRadioButtonValue_POSDemo"]).Checked ? '1' : '0';
            CarrierService.CarrierConfiguration.RuntimeInstallCommandLine = sbCommandLine.ToString();

            return base.BeforeGoingNextPage(vs);
        }

        /// <summary>
        /// Deserialization target for this page. Controls maps control ids to their DOM objects and
        /// starts empty.
        /// </summary>
        public class ViewState : IViewState
        {
            public ViewState()
            {
                Controls = new Dictionary<string, IDOMBase>();
            }

            public Dictionary<string, IDOMBase> Controls { get; set; }
        }
    }
}
