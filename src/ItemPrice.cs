/// <summary>
/// An Item's Prices
/// </summary>
public class ItemPrice
{
    /// <summary>
    /// Gets the price to display in the store.
    /// </summary>
    /// <value>The price.</value>
    public string Price { get; private set; }
    /// <summary>
    /// Gets the numerical price to display in the store.
    /// </summary>
    /// <value>The price.</value>
    public string PriceValue { get; private set; }

    /// <summary>
    /// Gets the currency of the price.
    /// </summary>
    /// <value>The currency.</value>
    public string Currency { get; private set; }

    /// <summary>
    /// Gets the game reagents.
    /// </summary>
    /// <value>The reagents.</value>
    public string Reagents { get; private set; }

    /// <summary>
    /// The store product ID
    /// </summary>
    public string GameID, StoreID;

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemPrice"/> class.
    /// </summary>
    /// <param name="gameID">This item's game store ID.</param>
    /// <param name="StoreID">This item's platform store ID.</param>
    /// <param name="reagents">This item's reagents value</param>
    public ItemPrice(string gameID, string StoreID, int reagents)
    {
        this.GameID = gameID;
        this.StoreID = StoreID;
        // Reagents is kept as text: 150 becomes "150".
        Reagents = reagents.ToString();
        Price = string.Empty;
        Currency = string.Empty;
    }

    /// <summary>
    /// Sets the store price.
    /// </summary>
    /// <param name="price">The store price.</param>
    /// <param name="currency">The store currency.</param>
    /// <param name="priceValue">The store numerical price value.</param>
    public void SetStorePrice(string price, string currency, string priceValue)
    {
        Price = price;
        Currency = currency;
        PriceValue = priceValue;
    }

    /// <summary>
    /// Returns the display price only when both price and currency are set. A null price or
    /// currency is not equal to string.Empty, so it passes this check and Price is returned as it
    /// is.
    /// </summary>
    public string GetFullPrice()
    {
        if (Price != string.Empty && Currency != string.Empty)
        {
            return Price;
        }
        return string.Empty;
    }
}
