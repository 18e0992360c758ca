/*
 * Price tier with its category id and its USD and EUR amounts.
 */
namespace GarmeDor.models
{
    public class RmpPrice
    {
        public PriceCategory id { get; set; }
        public float price_usd { get; set; }
        public float price_eur { get; set; }
    }
}
