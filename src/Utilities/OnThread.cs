/*
 * Runs a delegate on a separate long-running task and waits for its result while the calling
 * thread's dispatcher keeps pumping, so a UI thread stays responsive. Failures from the task are
 * rethrown as their first inner exception.
 */
namespace MimeTec.Applications.VPad.Utilities
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    internal static class OnThread
    {
        internal static T PopOnNewTask<T>(Delegate Method, params object[] Args)
        {
            try
            {
                var task = Task.Factory.StartNew<T>(() => (T)Method.DynamicInvoke(Args), TaskCreationOptions.LongRunning);
                WaitWithPumping(task);
                return task.Result;
            }
            catch (AggregateException ex)
            {
                Exception e = ex.Flatten().InnerExceptions[0];
                if (e != null)
                {
                    throw e;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void WaitWithPumping(this Task task)
        {
            if (task == null)
            {
                return;
            }

            // The nested frame runs the dispatcher loop until the continuation sets Continue to
            // false when the task ends; Wait then only confirms completion.
            var nestedFrame = new DispatcherFrame();
            task.ContinueWith(_ => nestedFrame.Continue = false);
            Dispatcher.PushFrame(nestedFrame);
            task.Wait();
        }
    }
}
