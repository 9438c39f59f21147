/*
 * Checks that a launch on a reset device shows exactly LoginWaitPage and then StartPage, by
 * recording the type of each page the platform reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ZalroDex.Tests
{
    public class StartTests
    {
        [Fact]
        public void WithoutAccountLoginWaitPageGivesWayToStartPage()
        {
            var shown = new List<Type>();
            // The list is locked on every add and read, since pages may be reported on another
            // thread.
            Action<Page> record = p => { lock (shown) shown.Add(p.GetType()); };
            Platform.PageShown += record;
            // The finally removes the handler, so pages shown by later tests are not recorded
            // here.
            try
            {
                AppHost.ResetDevice();
                AppHost.Launch();
                AppHost.WaitFor(() => Platform.CurrentPage is StartPage, "StartPage");
                lock (shown) Assert.Equal(new[] { typeof(LoginWaitPage), typeof(StartPage) }, shown.ToArray());
            }
            finally { Platform.PageShown -= record; }
        }
    }
}
