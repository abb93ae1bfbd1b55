/*
 * Runs an action on the dispatcher's thread: directly and synchronously when the caller is already
 * on it, otherwise queued asynchronously at normal priority.
 */
using System.Windows.Threading;
using System;

namespace WebCompanionInstaller
{
    public static class DispatcherEx
    {
        public static void InvokeOrExecute(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
