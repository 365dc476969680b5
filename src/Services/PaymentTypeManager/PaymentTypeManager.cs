/*
 * Maps a payment's name to a payment type code from settings, and falls back to
 * T88InvoiceServiceApi.DefaultPaymentType when the name has no entry. The settings are parsed once
 * in the constructor, so later settings changes are not picked up.
 */
using System.Collections.Generic;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using Resto.Front.Api.DrabeDex.Services.Cfg;
using Resto.Front.Api.DrabeDex.Api;
using Resto.Front.Api.DrabeDex.Extension;

namespace Resto.Front.Api.DrabeDex.Services.PaymentTypeManager
{
    internal class PaymentTypeManager : IPaymentTypeManager
    {
        private Dictionary<string, string> PaymentTypes { get; set; }

        public PaymentTypeManager(SettingsService settingsService)
        {
            PaymentTypes = settingsService.PaymentTypes.ParseSettingsDefines();
        }

        public string Get88PaymentType(ChequePayment chequePayment)
        {
            return PaymentTypes.TryGetValue(chequePayment.Name, out var paymentType)
                ? paymentType
                : T88InvoiceServiceApi.DefaultPaymentType;
        }

        /// <summary>
        /// This overload does the same lookup as the cheque overload, but keys on the payment's
        /// type name.
        /// </summary>
        public string Get88PaymentType(PaymentWrapper payment)
        {
            return PaymentTypes.TryGetValue(payment.Type.Name, out var paymentType)
                ? paymentType
                : T88InvoiceServiceApi.DefaultPaymentType;
        }
    }
}
