/*
 * Contract whose two Get88PaymentType overloads give a payment-type string for either a cheque
 * payment or a wrapped order payment.
 */
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;

namespace Resto.Front.Api.DrabeDex.Services.PaymentTypeManager
{
    public interface IPaymentTypeManager
    {
        string Get88PaymentType(ChequePayment chequePayment);

        string Get88PaymentType(PaymentWrapper payment);
    }
}
