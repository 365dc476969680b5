/*
 * Contract that turns a cheque payment, or an amount with a payment-type string, into a Payment
 * model.
 */
namespace Resto.Front.Api.DrabeDex.Api.PaymentFactory
{
    using Models;

    using Resto.Front.Api.Data.Device.Tasks;

    internal interface IPaymentFactory
    {
        Payment GetPayment(ChequePayment chequePayment);

        Payment GetPayment(decimal amount, string paymentType);
    }
}
