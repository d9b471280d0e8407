namespace PmsAdvanceOnline.Contracts.Reports;

public class PurchaseBehaviourMatrixResponse
{
}
