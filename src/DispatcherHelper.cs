/*
 * Runs a nested dispatcher loop until the queue reaches a Background-priority callback, which ends
 * the frame, so pending work of higher priority runs first.
 */
using System.Windows.Threading;

namespace SerialCom
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// 让界面线程先执行完队列中尚未执行的任务
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
