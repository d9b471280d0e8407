/*
 * Defines the sync operations for offline tenants: a readiness check, reuse of an earlier result,
 * a sync of the current tenant, and a sync of an explicitly given tenant tied to a tracker job id.
 */
using PmsAdvanceOnline.Application.Models;

namespace PmsAdvanceOnline.Api.Services;

public interface IOfflineDatabaseSyncService
{
    Task<OfflineSyncResult> EnsureOfflineTenantReadyAsync(CancellationToken cancellationToken);
    Task<OfflineSyncResult?> TryGetReusableOfflineSyncResultAsync(CancellationToken cancellationToken);
    Task<OfflineSyncResult> SyncCurrentOfflineTenantAsync(CancellationToken cancellationToken);
    Task<OfflineSyncResult> SyncOfflineTenantAsync(TenantContext tenant, string syncJobId, CancellationToken cancellationToken);
}
