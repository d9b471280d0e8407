/*
 * Reports the current trial access status through a single query.
 */
namespace PmsAdvanceOnline.Api.Services;

public interface ITrialAccessService
{
    TrialAccessStatus GetStatus();
}
