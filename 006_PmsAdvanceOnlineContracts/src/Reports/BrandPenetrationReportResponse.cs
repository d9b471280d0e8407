namespace PmsAdvanceOnline.Contracts.Reports;

public class BrandPenetrationReportResponse
{
}
