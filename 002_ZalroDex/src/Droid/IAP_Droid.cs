// Stands in for Google Play billing: it lists the products but nothing is ever paid.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.IAP_Droid))]

namespace ZalroDex.Droid
{
    /// <summary>
    /// Every outcome comes through OnEventComplete with a StatusEventParam: purchases fail as not
    /// paid, Restore and CancelSubscription find nothing. OnProductsFound sends the product list as sender.
    /// </summary>
    public class IAP_Droid : IIAP
    {
        public event EventHandler OnEventComplete;
        public event EventHandler OnProductsFound;

        private static List<Product> Products()
        {
            return new List<Product> { new Product { ProductIdentifier = "gg.branovik.1m", FormattedPrice = "4,99 €" } };
        }

        public void BuyOneWeek()
        {
            OnEventComplete?.Invoke(this, new StatusEventParam(false, "PaymentNotCompleted"));
        }

        public void BuyOneMonth()
        {
            OnEventComplete?.Invoke(this, new StatusEventParam(false, "PaymentNotCompleted"));
        }

        public void CancelSubscription()
        {
            OnEventComplete?.Invoke(this, new StatusEventParam(false, "NoSubscription"));
        }

        public void Restore()
        {
            OnEventComplete?.Invoke(this, new StatusEventParam(false, "NoPurchaseToRestore"));
        }

        public void QueryInventory()
        {
            OnProductsFound?.Invoke(Products(), EventArgs.Empty);
        }

        public Task<List<Product>> ListProduct()
        {
            return Task.FromResult(Products());
        }
    }
}
