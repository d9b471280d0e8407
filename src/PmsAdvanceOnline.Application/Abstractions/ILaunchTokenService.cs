/*
 * Turns launch tokens into a LaunchPayload through a try-style read that returns an error message,
 * and builds tokens from a payload.
 */
using PmsAdvanceOnline.Application.Models;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ILaunchTokenService
{
    bool TryRead(string token, out LaunchPayload? payload, out string errorMessage);
    string Create(LaunchPayload payload);
}
