namespace Markers.Compatibility.Charting
{
    /// <summary>
    /// One row of the order book as the offers view shows it.
    /// </summary>
    public class Offer
    {
        public decimal Price { get; set; }
        public int Amount { get; set; }
        public int Offerers { get; set; }
        public int AvailableOffers { get; set; }

        public Offer(decimal price, int amount, int offerers, int availableOffers)
        {
            Price = price;
            Amount = amount;
            Offerers = offerers;
            AvailableOffers = availableOffers;
        }
    }
}
