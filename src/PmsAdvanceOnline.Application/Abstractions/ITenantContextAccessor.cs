/*
 * Holds the current TenantContext: SetCurrent stores it, GetCurrent reads it back and Clear
 * removes it.
 */
using PmsAdvanceOnline.Application.Models;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ITenantContextAccessor
{
    TenantContext GetCurrent();
    void SetCurrent(TenantContext context);
    void Clear();
}
