namespace ZalroDex
{
    /// <summary>
    /// A store product as IIAP.ListProduct lists it: its store id and its price in the user's
    /// currency, ready to display.
    /// </summary>
    public class Product
    {
        public string ProductIdentifier { get; set; }
        public string FormattedPrice { get; set; }
    }
}
