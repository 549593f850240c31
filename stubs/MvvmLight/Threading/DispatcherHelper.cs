// Stand-in for MvvmLight's DispatcherHelper (GalaSoft.MvvmLight.Threading), written from the app's
// callers: Initialize keeps the UI dispatcher; CheckBeginInvokeOnUI runs the action at once on the UI
// thread, else queues it there.
using System;
using System.Windows;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        private static Dispatcher _uiDispatcher;

        public static void Initialize()
        {
            _uiDispatcher = Deployment.Current.Dispatcher;
        }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            var dispatcher = _uiDispatcher ?? Deployment.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
