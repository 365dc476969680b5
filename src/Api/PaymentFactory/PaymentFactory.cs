/*
 * Builds Payment records in two ways: from a cheque payment, whose sum becomes the amount and
 * whose type comes from the payment type manager's Get88PaymentType, or directly from a given
 * amount and type string.
 */
namespace Resto.Front.Api.DrabeDex.Api.PaymentFactory
{
    using Models;

    using Resto.Front.Api.Data.Device.Tasks;
    using Resto.Front.Api.DrabeDex.Services.PaymentTypeManager;

    public class PaymentFactory : IPaymentFactory
    {
        private readonly IPaymentTypeManager _paymentTypeManager;

        public PaymentFactory(IPaymentTypeManager paymentTypeManager)
        {
            _paymentTypeManager = paymentTypeManager;
        }

        public Payment GetPayment(ChequePayment chequePayment)
        {
            var payment = new Payment
            {
                Amount = chequePayment.Sum,
                PaymentType = _paymentTypeManager.Get88PaymentType(chequePayment),
            };

            return payment;
        }

        /// <summary>
        /// Nothing is validated; amount and type pass through unchanged.
        /// </summary>
        public Payment GetPayment(decimal amount, string paymentType)
        {
            var payment = new Payment
            {
                Amount = amount,
                PaymentType = paymentType,
            };

            return payment;
        }
    }
}
