/*
 * Before organization details on an order are edited, turns a fully prepaid order's prepayments
 * into ordinary payments once the user confirms. The constructor subscribes to the notification,
 * the handler checks the prepayment and shows a popup, and the payment screen is then edited.
 * StartAsync and StopAsync do nothing, and the subscription lasts until Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.DrabeDex.Services.EventHandlers {
    internal class BeforeOrganizationDetailsEdited : IHostedService, IDisposable {
        private readonly IDisposable _subscription;

        public BeforeOrganizationDetailsEdited() {
            _subscription = PluginContext.Notifications.BeforeOrganizationDetailsEdited
                .Subscribe(OnBeforeOrganizationDetailsEdited);
        }

        /// <summary>
        /// An order counts as prepaid only when its prepay sums equal the result sum exactly: with
        /// a total of 100, prepayments of 60 and 40 qualify, while 60 alone does not.
        /// </summary>
        private static bool IsOrderPrepaid(IOrder order) => order.Payments
            .Where(p => p.IsPrepay)
            .Sum(p => p.Sum) == order.ResultSum;

        private void OnBeforeOrganizationDetailsEdited(
            (IOrder order, IViewManager viewManager) eventArgs) {
            var order = eventArgs.order;

            if (!IsOrderPrepaid(order)) {
                return;
            }

            var viewManager = eventArgs.viewManager;

            // Returns true for the confirm button; cancelling leaves the order unchanged.
            if (!viewManager.ShowOkCancelPopup("Warning",
                "Prepayment will be removed and added as normal payment",
                "I understand and want to continue",
                "No I don't want to remove prepayment")) {
                return;
            }

            // Every prepayment item on the payment screen is replaced; each is deleted and
            // re-added with the same sum, data and type.
            PluginContext.Operations.TryEditCurrentPaymentScreen(tParams => {
                // ToList snapshots the prepay items first, so deletions inside the loop do not
                // disturb the enumeration.
                foreach (var pItem in tParams.context.Payments.Where(p => p.IsPrepay).ToList()) {
                    tParams.service.DeletePaymentItem(pItem, tParams.order, tParams.service.GetDefaultCredentials());
                    tParams.service.AddPaymentItem(pItem.Sum,
                        pItem.AdditionalData as IPaymentItemAdditionalData, pItem.Type, tParams.order,
                        tParams.service.GetDefaultCredentials());
                    // Hack: TryEditCurrentPaymentScreen не обновляет элемент из оригинального заказа
                    PluginContext.Operations.DeletePaymentItem(pItem,
                        PluginContext.Operations.GetOrderById(tParams.context.OrderId),
                        PluginContext.Operations.GetDefaultCredentials());
                }
                return null;
            });
        }

        public void Dispose() {
            // After this the handler no longer runs for new edits.
            _subscription.Dispose();
        }

        public Task StartAsync(CancellationToken cancellationToken) {
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) {
            return Task.CompletedTask;
        }
    }
}
