/*
 * One order line's sum, VAT rate and discount share; Amount is Sum minus Discount.
 */
namespace Plugin.SailPlay.App.Models;

public class FiscalizationItem
{
    public decimal Sum { get; set; }
    public decimal Discount { get; set; }
    public decimal? VatPercent { get; set; }
    public decimal Amount => Sum - Discount;
}
