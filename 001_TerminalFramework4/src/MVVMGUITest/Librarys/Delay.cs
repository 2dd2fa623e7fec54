/*
 * Waits a number of milliseconds on a WPF dispatcher thread without freezing it, by pumping queued
 * dispatcher work until the time has passed.
 */
using System;
using System.Windows.Threading;
using System.Security.Permissions;
using System.Security;

namespace MVVMGUITest.Librarys
{
    class Delay
    {
        public static void Delaym(int mm)
        {
            DateTime current = DateTime.Now;
            // Each pass runs pending dispatcher work, so the thread keeps busy while waiting. When
            // mm is zero or negative, the condition is false at once and the method returns.
            while (current.AddMilliseconds(mm) > DateTime.Now)
            {
                DispatcherHelper.DoEvents();
            }
            return;
        }
        public static class DispatcherHelper
        {
            [SecurityPermissionAttribute(SecurityAction.Demand,   Flags = SecurityPermissionFlag.UnmanagedCode)]   
            public static void DoEvents()
            {
                DispatcherFrame frame = new DispatcherFrame();
                // ExitFrames is queued at Background priority, below input and rendering, so
                // PushFrame first runs the higher-priority work already waiting. The frame ends
                // when ExitFrames runs.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
                // PushFrame throws InvalidOperationException when, for example, dispatcher
                // processing is disabled. Discarding it lets the delay loop go on.
                try
                {
                    Dispatcher.PushFrame(frame);
                }
                catch (InvalidOperationException)
                {
                }
            }

            private static object ExitFrames(object frame)
            {
                ((DispatcherFrame)frame).Continue = false;

                return null;
            }
        }
    }
}
