/*
 * Handles a wizard page's events in the same pattern as the other setting page. Run deserializes
 * the front-end JSON into a ViewState and dispatches on the action name, OnLoad caches and returns
 * the page state, and OnGoBack and OnGoNext replace the cache. Its BeforeGoingNextPage sets six
 * fixed characters, counted back from the end of the runtime install command line, from five
 * checkboxes. It then appends a campaign id that GetCampaignId picks from the wizard's bundle id.
 */
using GenericSetup.BundleResource.OutsideCatering;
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
    internal class Setting2EventHandler : BaseEventHandler
    {
        #region Properties
        /// <summary>
        /// Null until the first Init. Afterwards it holds the last state received, which OnLoad
        /// returns instead of reapplying bundle values.
        /// </summary>
        ViewState _viewState;
        Dictionary<string, Func<SenderArgs, IViewState, SciterValue, bool>> _actions;
        #endregion

        #region Constructor
        public Setting2EventHandler()
        {
            Initialize();
        }
        private void Initialize()
        {
            // Action names missing from this table make Run throw KeyNotFoundException.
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
            ViewState vs = null;
            if (!string.IsNullOrEmpty(viewState))
            {
                // Called on the raw JSON before it is deserialized.
                SettingEventHandler2.EnsureViewStateTypes(viewState);
                // TypeNameHandling.All is used here, whereas the other setting page uses Auto.
                // Type names in the JSON decide the concrete IDOMBase types in Controls, and the
                // checkbox casts below rely on them.
                var settings = new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.All,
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
            // Bundle resource values are applied only when the first Init carries a state, and a
            // null state gives an empty ViewState.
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
            // The callback receives the serialized EventResult with Succeed set and the cached
            // state, built when the posted delegate runs.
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
            _viewState = (ViewState)vs;

            return GoBack(senderArgs, vs, asyncSenderCallback);
        }

        public override bool OnGoNext(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            // Cached so that returning to this page through Init shows these choices.
            _viewState = (ViewState)vs;

            // Edits the command line before GoNext, and the boolean it returns is not checked.
            BeforeGoingNextPage(vs);

            return GoNext(senderArgs, vs, asyncSenderCallback);
        }
        public override bool BeforeGoingNextPage(IViewState vs)
        {
            ViewState viewState = (ViewState)vs;

            // A stored command line takes precedence over the bundle's template, so the offsets
            // below are measured from whatever string is already there.
            var cmd = CarrierService.CarrierConfiguration.RuntimeInstallCommandLine;
            if (string.IsNullOrEmpty(cmd))
            {
                cmd = OutsideCateringResource.LCASetup;
            }

            StringBuilder sbCommandLine = new StringBuilder(cmd);
            // Offsets reach back 16 characters, so the string needs at least 16. For example, with
            // length 30, POSDemo sets index 14 and 25, MobileStaff_no_language index 15,
            // Chief_test index 16, PCmedium index 19 and MobileStaff index 24.
            var pos = sbCommandLine.Length;
            sbCommandLine[pos - 14] = ((DOMCheckBox)viewState.Controls["cb_RtiRadioButtonValue_Chief_test"]).Checked ? '1' : '0';
            sbCommandLine[pos - 11] = ((DOMCheckBox)viewState.Controls["cb_RtiRadioButtonValue_PCmedium"]).Checked ? '1' : '0';
            sbCommandLine[pos - 5] = ((DOMCheckBox)viewState.Controls["cb_RtiRadioButtonValue_POSDemo"]).Checked ? '1' : '0';
            // The POSDemo checkbox drives two positions, this one and the one five from the end.
            sbCommandLine[pos - 16] = ((DOMCheckBox)viewState.Controls["cb_RtiRadioButtonValue_POSDemo"]).Checked ? '1' : '0';
            sbCommandLine[pos - 15] = ((DOMCheckBox)viewState.Controls["cb_RtiRadioButtonValue_MobileStaff_no_language"]).Checked ? '1' : '0';
            sbCommandLine[pos - 6] = ((DOMCheckBox)viewState.Controls["cb_RtiRadioButtonValue_MobileStaff"]).Checked ? '1' : '0';
            // The campaign id is appended after the character edits, so it does not shift the
            // offsets used above, and an unknown bundle id appends nothing.
            CarrierService.CarrierConfiguration.RuntimeInstallCommandLine = sbCommandLine.ToString() + GetCampaignId(WizardConfig.BundleId);

            return base.BeforeGoingNextPage(vs);
        }

        /// <summary>
        /// Maps the three known product codes to their license codes. Any other value, including
        /// null, matches no case and returns an empty string.
        /// </summary>
        protected static string GetCampaignId(string bundleID)
        {
            string strCampaignId = string.Empty;
            switch (bundleID)
            {
                case ProductCode.ProductCode_POSCOMP:
                    strCampaignId = LicenseCodeConst.LicenseCode_POSCOMP;
                    break;
                case ProductCode.ProductCode_ROOD:
                    strCampaignId = LicenseCodeConst.LicenseCode_ROOD;
                    break;
                case ProductCode.ProductCode_MarinaCamping:
                    strCampaignId = LicenseCodeConst.LicenseCode_MarinaCamping;
                    break;
            }
            return strCampaignId;
        }

        /// <summary>
        /// Deserialization target for this page, whose Controls map starts empty and is filled from
        /// the JSON.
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
