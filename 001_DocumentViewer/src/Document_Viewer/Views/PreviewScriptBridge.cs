using System.Runtime.InteropServices;
using System.Windows;

namespace Document_Viewer.Views
{
    /// <summary>
    /// COM-visible bridge for the preview script (request next lazy OXPS or XPS page batch).
    /// </summary>
    [ComVisible(true)]
    public class PreviewScriptBridge
    {
        private readonly ViewerPage _owner;

        public PreviewScriptBridge(ViewerPage owner)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        public void RequestNextOxpsPage()
        {
            // The script calls in from outside WPF, so the load is queued on the UI thread and
            // this call returns straight away without waiting for the batch.
            Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
            {
                try
                {
                    // Errors are caught inside the lambda because an exception from an async
                    // lambda passed as Action would otherwise go unhandled on the dispatcher.
                    await _owner.LoadNextLazyOxpsPageBatchAsync();
                }
                catch (Exception)
                {
                    /* Ignore failed or overlapping requests. */
                }
            }));
        }

        public void RequestNextXpsPage()
        {
            // This queues work in the same way as the OXPS request, but for XPS batches.
            Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
            {
                try
                {
                    await _owner.LoadNextLazyXpsPageBatchAsync();
                }
                catch (Exception)
                {
                    /* Ignore failed or overlapping requests. */
                }
            }));
        }
    }
}
