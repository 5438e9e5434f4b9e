// Stand-in for the Adjust attribution SDK (com.adjust.sdk; IAdjust and its enums stay in src): tracked
// events are written to the log.
namespace com.adjust.sdk
{
    public class AdjustConfig
    {
    }

    public class AdjustEvent
    {
        internal readonly string eventToken;
        internal double? revenue;
        internal string currency;
        internal string transactionId;

        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }

        public void setRevenue(double amount, string currency) { revenue = amount; this.currency = currency; }

        /// <summary>
        /// The receipt argument is dropped here, while the Adjust SDK's event stores it along with
        /// the transaction id.
        /// </summary>
        public void setReceipt(string receipt, string transactionId) { this.transactionId = transactionId; }
    }

    public static class Adjust
    {
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            UnityEngine.Debug.Log("[Adjust] trackEvent " + adjustEvent.eventToken
                + (adjustEvent.revenue.HasValue ? " revenue " + adjustEvent.revenue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + adjustEvent.currency : "")
                + (adjustEvent.transactionId != null ? " transaction " + adjustEvent.transactionId : ""));
        }
    }
}
