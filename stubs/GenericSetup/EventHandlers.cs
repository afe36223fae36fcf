// Stand-in for the GenericSetup framework's event handler types and its Sciter host.
using System;
using System.Collections.Generic;
using H2OSciter;
using Newtonsoft.Json;

namespace GenericSetup.EventHandlers
{
    /// <summary>
    /// A page's handler, called by the name it was registered under.
    /// </summary>
    public interface IBaseEventHandler
    {
        bool Run(SenderArgs senderArgs, string viewState, SciterValue asyncSenderCallback);
    }

    /// <summary>
    /// The base of the page handlers: each default answers the page with success.
    /// </summary>
    public abstract class BaseEventHandler : IBaseEventHandler
    {
        public abstract bool Run(SenderArgs senderArgs, string viewState, SciterValue asyncSenderCallback);

        #region Page events
        public virtual bool OnLoad(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            return true;
        }

        public virtual bool OnGoBack(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            return GoBack(senderArgs, vs, asyncSenderCallback);
        }

        public virtual bool OnGoNext(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            return GoNext(senderArgs, vs, asyncSenderCallback);
        }

        /// <summary>
        /// [OK]: closes the wizard.
        /// </summary>
        public virtual bool OnAccept(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            CustomSciterHost.IsClosed = true;
            return Answer(asyncSenderCallback);
        }

        public virtual bool OnCloseRequest(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            return Answer(asyncSenderCallback);
        }

        public virtual bool OnCloseCanceled(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            return Answer(asyncSenderCallback);
        }

        public virtual bool OnClose(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            CustomSciterHost.IsClosed = true;
            return Answer(asyncSenderCallback);
        }

        public virtual bool BeforeGoingNextPage(IViewState vs)
        {
            return true;
        }
        #endregion

        #region Navigation
        public bool GoBack(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            return Answer(asyncSenderCallback);
        }

        public bool GoNext(SenderArgs senderArgs, IViewState vs, SciterValue asyncSenderCallback)
        {
            return Answer(asyncSenderCallback);
        }
        #endregion

        /// <summary>
        /// The stand-in bundle holds no control values, so the view state is returned as given.
        /// </summary>
        protected IViewState ReplaceControlsValueWithBundleResource(IViewState vs)
        {
            return vs;
        }

        private static bool Answer(SciterValue asyncSenderCallback)
        {
            CustomSciterHost.InvokePost(() =>
            {
                var result = new EventResult() { Succeed = true };
                asyncSenderCallback.Call(new SciterValue(JsonConvert.SerializeObject(result)));
            });
            return true;
        }
    }

    /// <summary>
    /// The event that a page sends.
    /// </summary>
    public class SenderArgs
    {
        public string Action { get; set; }
    }

    /// <summary>
    /// The state of a page's view.
    /// </summary>
    public interface IViewState
    {
    }

    /// <summary>
    /// The answer to a page.
    /// </summary>
    public class EventResult
    {
        public bool Succeed { get; set; }

        public IViewState ViewState { get; set; }

        /// <summary>
        /// The action names that the pages send.
        /// </summary>
        public static class EventActionName
        {
            public const string Init = "LOAD";
            public const string GoBack = "GO_BACK";
            public const string GoNext = "GO_NEXT";
            public const string CloseRequest = "CLOSE_REQUEST";
            public const string CloseCanceled = "CLOSE_CANCELED";
            public const string CloseCompleted = "CLOSE";
        }
    }

    /// <summary>
    /// What the wizard carries to the installers.
    /// </summary>
    public static class CarrierService
    {
        /// <summary>
        /// The digits handed to the runtime installer; null until a page writes them.
        /// </summary>
        public static string RuntimeInstallCommandLine { get; set; }

        public static class CarrierConfiguration
        {
            /// <summary>
            /// The same value as <see cref="CarrierService.RuntimeInstallCommandLine"/>.
            /// </summary>
            public static string RuntimeInstallCommandLine
            {
                get { return CarrierService.RuntimeInstallCommandLine; }
                set { CarrierService.RuntimeInstallCommandLine = value; }
            }
        }
    }

    /// <summary>
    /// The Sciter window: what is posted to it runs after the handler returns.
    /// </summary>
    public static class CustomSciterHost
    {
        private static readonly Queue<Action> _posted = new Queue<Action>();

        internal static bool IsClosed { get; set; }

        public static void InvokePost(Action action)
        {
            _posted.Enqueue(action);
        }

        internal static void RunPosted()
        {
            while (_posted.Count > 0)
            {
                _posted.Dequeue()();
            }
        }
    }
}
