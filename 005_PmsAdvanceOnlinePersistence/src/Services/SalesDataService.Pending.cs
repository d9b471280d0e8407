using PmsAdvanceOnline.Contracts.Party;
using PmsAdvanceOnline.Contracts.Product;
using PmsAdvanceOnline.Contracts.Purchase;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Contracts.Sales;

namespace PmsAdvanceOnline.Persistence.Services;

// Interface members that no piece implements yet; each line goes when its report is written.
public partial class SalesDataService
{
}
