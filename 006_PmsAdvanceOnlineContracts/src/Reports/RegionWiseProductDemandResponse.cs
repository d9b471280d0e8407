namespace PmsAdvanceOnline.Contracts.Reports;

public class RegionWiseProductDemandResponse
{
}
