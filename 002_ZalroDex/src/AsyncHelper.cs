using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Fire-and-forget runner: the caller does not wait, and a failure is never left unobserved.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// With displayError and a page, a failure is shown on that page (no network or unknown
        /// error); otherwise it is only logged.
        /// </summary>
        public static async void execAsync(Func<Page, Task> action, Page page = null, bool displayError = true)
        {
            try
            {
                await action(page);
            }
            catch (Exception ex)
            {
                if (page == null || !displayError)
                    BranoVikClientController.DistantLog(ex);
                else if (ex is BranoVikErrorNoNetwork)
                    BranoVikClientController.DisplayNoNetworkAlert(page);
                else
                    BranoVikClientController.DisplayUnknownError(page, ex);
            }
        }
    }
}
