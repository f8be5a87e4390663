/*
 * Flags for the biometric methods available; both bits can be set together.
 */
using System;

namespace ObvaTo.VelneLin.Services;

[Flags]
public enum BiometricTypes
{
    None = 0,
    TouchId = 1,
    FaceId = 2,
}
