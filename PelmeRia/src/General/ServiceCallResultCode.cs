/*
 * Outcome codes for service calls; Ok is 1 and CallError is 0.
 */
namespace PelmeRia.General {
    public enum ServiceCallResultCode {
        CallError = 0,
        Ok = 1,
        InvalidRequest = 2,
        ServiceError = 3,
        Denied = 4
    }
}
