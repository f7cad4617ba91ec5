namespace TELNELIN.Licensing;

/// <summary>A hosted checkout created with purchase intent, as the frontend receives it from the Worker.</summary>
public sealed record CheckoutSession(string Id, Uri Url, DateTimeOffset? ExpiresAt);

/// <summary>The Worker's outcome for a checkout-creation request.</summary>
public sealed record CheckoutCreateResult(CheckoutCreateOutcome Outcome, CheckoutSession? Session = null);

/// <summary>The Worker's answer on whether a checkout has been paid, and by which customer.</summary>
public sealed record CheckoutStatusResult(CheckoutStatusOutcome Outcome, bool Paid = false, string? CustomerId = null);

/// <summary>The desktop's published billing products.</summary>
/// <remarks>
/// Configuration, not source. Polar issues new product ids per environment, so treating these as
/// changeable data is the difference between a test-mode rehearsal and a code edit.
/// <para>
/// Mode-blind on purpose: the Worker verifies that an id belongs to the environment it is running
/// against, so a desktop pointed at the wrong backend fails by refusal rather than by quietly
/// selling another environment's product.
/// </para>
/// </remarks>
public sealed record ProductCatalog(ProductIds Pro, ProductIds Commercial)
{
    /// <summary>The Polar product id for one product and interval - the single answer every caller asks this.</summary>
    /// <remarks>
    /// ONE PLACE FOR THE TWO-LEVEL READ. Every caller that needs a product's id reads it here instead
    /// of writing its own ternaries over these fields, so anything that changes which product a choice
    /// means changes this method, and nothing else follows it.
    /// </remarks>
    public string Id(PurchaseProduct product, BillingInterval interval)
    {
        // Any product other than Commercial reads the Pro ids, so a new enum member would silently
        // map to Pro until this line changes.
        var ids = product == PurchaseProduct.Commercial ? Commercial : Pro;
        // Likewise any interval other than Year resolves to the monthly id.
        return interval == BillingInterval.Year ? ids.Year : ids.Month;
    }
}

/// <summary>A month/year pair of Polar product ids for one purchasable product.</summary>
public sealed record ProductIds(string Month, string Year);

/// <summary>Base-unit chip prices for the purchase dialog, keyed by the same product ids the catalog holds.</summary>
/// <remarks>
/// SHOWN RATHER THAN ENFORCED, and that distinction is deliberate - a client-asserted checkout amount
/// would be a self-supplied discount. The currency travels WITH the amounts, because that too comes
/// from Polar, and a hardcoded symbol could be wrong for another product.
/// </remarks>
public sealed record DisplayPrices(string? Currency, bool TaxIncluded, PricePair Pro, PricePair Commercial)
{
    /// <summary>The displayed amount for one product and interval.</summary>
    public int Amount(PurchaseProduct product, BillingInterval interval)
    {
        // Mirrors the catalog lookup so a price and its product id always resolve for the same
        // product and interval; any non-Commercial product shows Pro prices.
        var prices = product == PurchaseProduct.Commercial ? Commercial : Pro;
        // Any interval other than Year shows the monthly amount; the amounts are base units, so
        // 1200 in a two-decimal currency would display as 12.00.
        return interval == BillingInterval.Year ? prices.Year : prices.Month;
    }
}

/// <summary>A month/year pair of base-unit amounts for one product.</summary>
public sealed record PricePair(int Month, int Year);
