using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

/// <summary>
/// Sale lines with their invoice's header values, for the margin and customer reports.
/// </summary>
public partial class SalesDataService
{
    /// <summary>
    /// One row per sale line, joined to its sale by invoice number and to the sale's party (left
    /// join). Total is the line's net amount, or its plain amount when that is missing. Profit is
    /// Total less quantity times the purchase rate: the highest purchase rate among the stock rows
    /// of the line's batch, else among all stock rows of the product, else 0. A missing party code
    /// becomes 0; the address is the party's, or the one stored on the sale when no party joins.
    /// </summary>
    private static IQueryable<SaleLineRow> BuildSaleLineQuery(PmsDbContext dbContext)
    {
        return from sale in dbContext.Sales.AsNoTracking()
               join detail in dbContext.SaleDetails.AsNoTracking() on sale.InvNo equals detail.InvNo
               join party in dbContext.Parties.AsNoTracking() on sale.PCode equals party.PCode into partyJoin
               from party in partyJoin.DefaultIfEmpty()
               let amount = detail.NetAmount ?? detail.Amount ?? 0d
               let purchaseRate = dbContext.Stocks.Where(x => x.PNo1 == detail.PNo1 && x.BatchNo == detail.BatchNo).Max(x => x.PurchaseRate)
                   ?? dbContext.Stocks.Where(x => x.PNo1 == detail.PNo1).Max(x => x.PurchaseRate)
               select new SaleLineRow
               {
                   InvNo = sale.InvNo,
                   InvDate = sale.InvDate,
                   PartyId = sale.PCode ?? 0,
                   PartyName = party != null ? party.PName : null,
                   PartyAdd1 = party != null ? party.Address1 : sale.PartyAdd1,
                   BuyerGroup = sale.BuyerGroup,
                   SaleReturn = sale.SaleReturn ?? 0d,
                   ProductCode = detail.PNo1,
                   Qty = detail.Quantity ?? 0d,
                   Total = amount,
                   Profit = amount - (detail.Quantity ?? 0d) * (purchaseRate ?? 0d)
               };
    }

    private sealed class SaleLineRow
    {
        public string? InvNo { get; set; }
        public DateTime? InvDate { get; set; }
        public int PartyId { get; set; }
        public string? PartyName { get; set; }
        public string? PartyAdd1 { get; set; }
        public string? BuyerGroup { get; set; }
        public double SaleReturn { get; set; }
        public int? ProductCode { get; set; }
        public double Qty { get; set; }
        public double Total { get; set; }
        public double Profit { get; set; }
    }
}

/// <summary>
/// Party type values stored in Party.PartyType.
/// </summary>
public static class AccountingUnitConstants
{
    public const string Buyer = "Buyer";
}
