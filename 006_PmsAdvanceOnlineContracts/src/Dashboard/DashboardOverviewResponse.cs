namespace PmsAdvanceOnline.Contracts.Dashboard;

public class DashboardOverviewResponse
{
}
