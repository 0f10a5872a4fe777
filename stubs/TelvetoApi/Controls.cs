// Stand-in for the partner's REST server: in-process controls for tests (no HTTP endpoint exposes them).
namespace TelvetoApi;

/// <summary>The server's clock: local time plus an offset a test may set.</summary>
public static class Clock
{
    static TimeSpan offset;

    public static DateTime Now
    {
        get => DateTime.SpecifyKind(DateTime.Now + offset, DateTimeKind.Unspecified);
        set => offset = value - DateTime.Now;
    }
}

/// <summary>The payment gateway (billing stand-in): a payment is paid only when a test approves it here.</summary>
public static class Payments
{
    public static bool Approve(long orderId) => TelvetoServer.Store?.Approve(orderId) ?? false;
}
