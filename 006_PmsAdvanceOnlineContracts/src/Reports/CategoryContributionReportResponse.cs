namespace PmsAdvanceOnline.Contracts.Reports;

public class CategoryContributionReportResponse
{
}
