/*
 * Describes a single charge tied to a subscription: its state, dates, amounts, receiver bank
 * details and flags. These are read from JSON, and the nested subscription is parsed into a
 * UserSubscriptionData. The parameterless constructor and a null source both leave every property
 * at its default.
 */
using System;

using Newtonsoft.Json.Linq;

using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class ChargeData
    {
        public int Id { get; set; }
        public SubscriptionStateEnum State { get; set; }
        public string ReferenceId { get; set; }
        public DateTime? InsertDate { get; set; }
        public DateTime? ChargeDate { get; set; }
        public DateTime? LastExecDate { get; set; }
        public decimal Sum { get; set; }
        public decimal? AmountToPay { get; set; }
        public string Description { get; set; }
        public string ReceiverInn { get; set; }
        public string ReceiverBik { get; set; }
        public string ReceiverAccount { get; set; }
        public string Data { get; set; }
        public bool AutoExecute { get; set; }
        public bool Hidden { get; set; }
        public UserSubscriptionData Subscription { get; set; }
        public DateTime? DiscountDate { get; set; }
        public decimal? DiscountSize { get; set; }

        public ChargeData()
        {
        }

        public ChargeData(JObject src)
        {
            if (src == null)
                return;

            Id = src.GetOrDefault("Id", 0);
            // State is cast from the raw integer, so 0 is used when the key is absent and unknown
            // numbers are kept unchanged.
            State = (SubscriptionStateEnum)src.GetOrDefault("State", 0);
            ReferenceId = src.GetOrDefault("ReferenceId", string.Empty);
            // The three dates are read as nullable with no fallback, unlike Sum, which falls back
            // to zero.
            InsertDate = src.GetOrDefault<DateTime?>("InsertDate");
            ChargeDate = src.GetOrDefault<DateTime?>("ChargeDate");
            LastExecDate = src.GetOrDefault<DateTime?>("LastExecDate");
            Sum = src.GetOrDefault("Sum", decimal.Zero);
            // AmountToPay is kept separate from Sum and read as nullable with no fallback, as are
            // DiscountSize and DiscountDate.
            AmountToPay = src.GetOrDefault<decimal?>("AmountToPay");
            Description = src.GetOrDefault("Description", string.Empty);
            ReceiverInn = src.GetOrDefault("ReceiverInn", string.Empty);
            ReceiverBik = src.GetOrDefault("ReceiverBik", string.Empty);
            ReceiverAccount = src.GetOrDefault("ReceiverAccount", string.Empty);
            Data = src.GetOrDefault("Data", string.Empty);
            AutoExecute = src.GetOrDefault("AutoExecute", false);
            Hidden = src.GetOrDefault("Hidden", false);
            // A new UserSubscriptionData is always built here whatever SelectObject returns, so
            // Subscription is non-null for any non-null source.
            Subscription = new UserSubscriptionData(src.SelectObject("Subscription"));
            DiscountSize = src.GetOrDefault<decimal?>("DiscountSize");
            DiscountDate = src.GetOrDefault<DateTime?>("DiscountDate");
        }
    }
}
