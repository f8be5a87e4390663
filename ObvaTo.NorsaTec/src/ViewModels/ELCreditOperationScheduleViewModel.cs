/*
 * Wraps one repayment-schedule entry for display. The constructor resolves the currency symbol
 * once, and each amount is formatted with it through ELFormat.WithCurrency. State and Color apply
 * the same three-way rule, so the text and its colour always agree.
 */
using ObvaTo.VelneLin.Data;
using System;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Платёж графика погашения кредита
    /// </summary>
    public class ELCreditOperationScheduleViewModel : BaseViewModel
    {
        private readonly CreditOperationScheduleData _data;
        private readonly string _currencySymbol;

        public ELCreditOperationScheduleViewModel(CreditOperationScheduleData data)
        {
            _data = data;
            _currencySymbol = ContractData.CurrencyCharCodeToSymbol(data.CurrencyCharCode);
        }

        public DateTime Date => _data.Date;

        public DateTime? FullRepaymentDate => _data.FullRepaymentDate;

        /// <summary>
        /// Погашен, просрочен (дата платежа прошла) или ожидается
        /// </summary>
        public string State
        {
            get
            {
                if (_data.FullRepaymentDate.HasValue)
                    return "Погашен";
                // Only the calendar day is compared, so a payment due today still counts as
                // pending. For example, a payment dated 10 March with no full repayment date reads
                // "Просрочен" on 11 March and is coloured red.
                return _data.Date.Date < DateTime.Today ? "Просрочен" : "Ожидается";
            }
        }

        public Color Color
        {
            get
            {
                if (_data.FullRepaymentDate.HasValue)
                    return ELFormat.ResourceColor("GalbelixGreen");
                return _data.Date.Date < DateTime.Today ? ELFormat.ResourceColor("GalbelixRed") : ELFormat.ResourceColor("GalbelixDarkGray");
            }
        }

        public string TotalSum => ELFormat.WithCurrency(_data.TotalSum, _currencySymbol);

        public string MainRest => ELFormat.WithCurrency(_data.MainRest, _currencySymbol);

        public string MainSum => ELFormat.WithCurrency(_data.MainSum, _currencySymbol);

        public string PercSum => ELFormat.WithCurrency(_data.PercSum, _currencySymbol);

        /// <summary>
        /// A missing penalty is shown as a zero amount with the currency symbol rather than left
        /// blank.
        /// </summary>
        public string PenaltySum => ELFormat.WithCurrency(_data.PenaltySum ?? 0, _currencySymbol);
    }
}
