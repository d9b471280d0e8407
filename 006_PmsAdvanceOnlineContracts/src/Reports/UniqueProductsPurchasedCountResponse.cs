namespace PmsAdvanceOnline.Contracts.Reports;

public class UniqueProductsPurchasedCountResponse
{
}
