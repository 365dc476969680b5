/*
 * Exercises each job of the plug-in by firing one of the stub host's event methods (PrintCheque,
 * PressPluginsMenuButton, EditOrganizationDetails or ChangeCulture) and then checking the requests
 * the fixture captured and what the host recorded in Printed and Popups. All tests share one
 * PluginFixture through the xUnit collection, so they run one at a time, and most of them start by
 * calling plugin.Reset with the orders they need. Answers for dialogs must be queued on
 * Host.Answers before the event fires, because the stub's dialogs dequeue them when asked and
 * treat an empty queue as a cancel.
 */
using System;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DrabeDex.Api.Enums;
using Resto.Front.Api.DrabeDex.Resources;
using Resto.Front.Api.DrabeDex.Services.ReferenceManager;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Stub;
using Xunit;
using static Resto.Front.Api.DrabeDex.Tests.TestData;

namespace Resto.Front.Api.DrabeDex.Tests
{
    /// <summary>One test a job of the plug-in, each driven by the host event that starts it.</summary>
    [Collection(PluginCollection.Name)]
    public class JobTests
    {
        /// <summary>
        /// Must equal the caption the plug-in adds. The start test expects it as the only
        /// registered button, and PressPluginsMenuButton looks it up by exact key, only writing a
        /// 'no plugins-menu button' line when it is missing, so a mismatch makes the copy test fail
        /// on its assertions rather than at the press.
        /// </summary>
        private const string CopyButton = "cyveTia cheque copy";
        private readonly PluginFixture plugin;

        public JobTests(PluginFixture plugin)
        {
            this.plugin = plugin;
        }

        private Host Host => plugin.Host;

        [Fact]
        public void StartChecksTheDeviceSendsThePinRegistersAllAndDisposeRemovesIt()
        {
            // A device of its own keeps the 1500 warning code off plugin.Device, which the other
            // tests share; it is disposed at the end.
            var device = PluginFixture.StartDevice();
            device.Gsc.Add("1500");

            var start = PluginFixture.StartIsolated(device);

            Assert.False(start.ShutDown);
            Assert.Equal("FR88 warning codes: 1500", Assert.Single(start.Messages));
            // Once reported in the single host message, the code is expected to be gone from the
            // device's list.
            Assert.DoesNotContain("1500", device.Gsc);
            Assert.Equal(CopyButton, Assert.Single(start.Buttons));
            Assert.Equal(1, start.Processors);
            Assert.True(start.Observers);
            Assert.Equal(0, start.Left);
            device.Dispose();
        }

        [Fact]
        public void AnEmptySettingStopsTheStartNamingIt()
        {
            // The extra arguments name the settings to leave empty. Both must show up in the log,
            // PinCode in the registration failure reason and ESIRNumber separately, and no cheque
            // task processor may stay registered.
            var start = PluginFixture.StartIsolated(plugin.Device, "ESIRNumber", "PinCode");

            Assert.True(start.ShutDown);
            Assert.Contains("wasn't registered. Reason: PinCode is null or empty", start.Log);
            Assert.Contains("ESIRNumber is null or empty", start.Log);
            Assert.Equal(0, start.Processors);
        }

        [Fact]
        public void SaleIsFiscalizedAndItsJournalPrintedOnTheBillPrinterOfTheOrdersSection()
        {
            // Two identical lines of product 1001 are expected back as one position with quantity
            // 2 and sum 600. The takeaway order at table 0 is for the printer check at the end.
            var order = Order(1, 1, Line("1001", 1, 300), Line("1001", 1, 300), Line("1002", 1, 1200));
            var takeaway = Order(9, 0, Line("1001", 1, 300));
            plugin.Reset(order, takeaway);
            // The cheque's 1800 is split into a cash payment of 800 and a card-list payment of
            // 1000, and the expected payments keep that order.
            var cheque = Cheque(order, 1800, Pay("Cash", 800));
            cheque.CardPayments.Add(Pay("Voucher", 1000));
            cheque.CustomerDetailsInfo = new CustomerDetailsInfo { Code = "10:123456789" };

            Host.PrintCheque(cheque);

            var sale = Assert.Single(plugin.Requests);
            Assert.Equal((DocumentType.Normal, TransactionType.Normal), (sale.InvoiceType, sale.TransactionType));
            Assert.Equal(("Ann", "10:123456789", "DrabeDex/1.0"), (sale.Cashier, sale.BuyerId, sale.InvoiceNumber));
            Assert.Equal(new[] { "Soup|2|300.00|600|B", "Steak|1|1200.00|1200|A" }, Items(sale.Positions));
            Assert.Equal(new[] { "800|1", "1000|0" }, Payments(sale));
            var printed = Assert.Single(Host.Printed);
            // Host.Print starts each record with the printer's name, so this checks that the
            // journal went to the bill printer of the section that holds table 1.
            Assert.StartsWith("printed on Hall printer:", printed);
            Assert.Contains("NORMAL SALE", printed);
            Assert.Contains("Total Purchase:                  1800.00", printed);
            Assert.Contains(plugin.Reference(order).ReferenceDocumentNumber, printed);
            // Host.Print turns a qrcode element into '[QR code] ' plus its value, so this expects
            // a QR code that carries a local http address.
            Assert.Contains("[QR code] http://127.0.0.1:", printed);

            Host.PrintCheque(Cheque(takeaway, 300, Pay("Cash", 300)));
            // The takeaway order is expected on the receipt printer instead of on a section's bill
            // printer.
            Assert.StartsWith("printed on Receipt printer:", Host.Printed.Last());
        }

        [Fact]
        public void FullRefundPointsAtTheSaleAndTakesTheOrdersPositionsAndPaymentsSummedPerType()
        {
            var order = Order(2, 2, Line("1002", 1, 1200));
            // Two card payments of 400 and 300 and one cash payment of 500. The refund is expected
            // to carry 700 and 500, one entry per type, taken from the order rather than from the
            // refund cheque's single cash payment of 1200.
            order.Payments.AddRange(new[] { Paid("Card", 400), Paid("Card", 300), Paid("Cash", 500) });
            plugin.Reset(order);
            Host.PrintCheque(Cheque(order, 1200, Pay("Cash", 1200)));
            var sale = plugin.Reference(order);

            var refund = Cheque(order, 1200, Pay("Cash", 1200));
            refund.IsRefund = true;
            Host.PrintCheque(refund);

            var request = plugin.Requests.Last();
            Assert.Equal((DocumentType.Normal, TransactionType.Refund), (request.InvoiceType, request.TransactionType));
            // The refund must point at the number and date recorded for the sale printed just
            // before it.
            Assert.Equal((sale.ReferenceDocumentNumber, sale.ReferenceDate), (request.ReferentDocumentNumber, request.ReferentDocumentDT));
            Assert.Equal(new[] { "Steak|1|1200.00|1200|A" }, Items(request.Positions));
            Assert.Equal(new[] { "700|2", "500|1" }, Payments(request));
            Assert.StartsWith("printed on Receipt printer:", Host.Printed.Last());
            Assert.Contains("NORMAL REFUND", Host.Printed.Last());
        }

        [Fact]
        public void AdvanceIsOneAdvanceInvoiceWithOnePrepaymentPositionAndRecordsThePrepaidSum()
        {
            var order = Order(3, 1, Line("1002", 1, 1200), Line("1001", 1, 300));
            order.Payments.Add(Paid("Cash", 1000, PaymentStatus.Pending, prepay: true));
            plugin.Reset(order);

            // A prepay sale of 600 for product 1002 and a prestorage sale of 400 for 1001 are
            // expected to collapse into one Prepayment position of 1000 that carries both
            // products' tax labels, A and B.
            Host.PrintCheque(Advance(order, 1000, Advance1, Sale("1002", 600, ChequeTransferType.Prepay), Sale("1001", 400, ChequeTransferType.Prestorage)));

            var advance = Assert.Single(plugin.Requests);
            Assert.Equal((DocumentType.Advance, TransactionType.Normal), (advance.InvoiceType, advance.TransactionType));
            Assert.Equal(new[] { "Prepayment|1|1000.00|1000|A,B" }, Items(advance.Positions));
            // A fresh ReferenceDataManager reads 1000, so the prepaid sum has to outlive the
            // instance that wrote it.
            Assert.Equal(1000, new ReferenceDataManager().PrepaymentSum(order.Id));
            Assert.Contains("ADVANCE SALE", Assert.Single(Host.Printed));
        }

        [Fact]
        public void ClosingAPrepaidOrderReversesTheAdvanceThenCarriesItOnTheNormalInvoice()
        {
            var order = Order(4, 1, Line("1002", 1, 1200), Line("1001", 1, 300));
            order.Payments.Add(Paid("Cash", 1000, PaymentStatus.Pending, prepay: true));
            plugin.Reset(order);
            Host.PrintCheque(Advance(order, 1000, Advance1, Sale("1002", 1000, ChequeTransferType.Prepay)));
            var advanceNumber = plugin.Reference(order).ReferenceDocumentNumber;
            // Stands for the closing step: the prepayment now sits beside a further cash payment
            // of 500, which makes up the order total of 1500.
            order.Payments = new[] { Paid("Cash", 1000, prepay: true), Paid("Cash", 500) }.ToList();

            Host.PrintCheque(Cheque(order, 1500, Pay("Cash", 500)));

            var requests = plugin.Requests;
            // The three requests are the advance, its reversal and the final invoice, in that
            // order; the reversal must come before the normal invoice.
            Assert.Equal(3, requests.Count);
            var reversal = requests[1];
            Assert.Equal((DocumentType.Advance, TransactionType.Refund, advanceNumber), (reversal.InvoiceType, reversal.TransactionType, reversal.ReferentDocumentNumber));
            // Only product 1002, with label A, was prepaid here, so the reversed position carries
            // label A alone.
            Assert.Equal(new[] { "Prepayment|1|1000.00|1000|A" }, Items(reversal.Positions));
            Assert.Equal(new[] { "1000|1" }, Payments(reversal));
            var invoice = requests[2];
            Assert.Equal((DocumentType.Normal, TransactionType.Normal), (invoice.InvoiceType, invoice.TransactionType));
            // The invoice carries the 1000 advance and leaves 1500 minus 1000 = 500 remaining,
            // which matches its only payment.
            Assert.Equal((1000m, 166.6667m, 500m), (invoice.Options.AdvanceAmount, invoice.Options.AdvanceTaxAmount, invoice.Options.RemainingAmount));
            Assert.Equal(new[] { "500|1" }, Payments(invoice));
            Assert.Contains("ADVANCE REFUND", Host.Printed[1]);
            Assert.Contains("NORMAL SALE", Host.Printed[2]);
        }

        [Fact]
        public void AnInvoiceTheDeviceRejectsFailsTheChequeWithTheDecodedStatusCodes()
        {
            var order = Order(5, 1, Line("1001", 1, 300));
            plugin.Reset(order);
            // With label B gone from the device, the position for product 1001 is expected to be
            // rejected with status 2310.
            plugin.Device.TaxRates.Remove("B");

            // Host.PrintCheque catches nothing, so the processor's exception reaches the test and
            // the cheque stops before anything is printed.
            var error = Assert.Throws<PaymentActionFailedException>(() => Host.PrintCheque(Cheque(order, 300, Pay("Cash", 300))));

            // The expected text uses \n inside the device's message and Environment.NewLine at the
            // end, so it must match exactly.
            Assert.Equal("Invoice creation failed with error: The invoice request is not valid\nItems[0].Labels\n" +
                "2310 - Invalid tax labels. Tax Labels sent by the POS are not defined" + Environment.NewLine + Environment.NewLine, error.Message);
            Assert.Empty(Host.Printed);
        }

        [Fact]
        public void TheCopyButtonPrintsACopyOfTheOrderNumberedInTheDialog()
        {
            var order = Order(6, 1, Line("1002", 1, 1200));
            plugin.Reset(order);
            Host.PrintCheque(Cheque(order, 1200, Pay("Cash", 1200)));
            // The stub's input dialog dequeues this 6 and returns it as the number entered, which
            // names order 6 for the copy.
            Host.Answers.Enqueue(6);

            Host.PressPluginsMenuButton(CopyButton);

            var copy = plugin.Requests.Last();
            Assert.Equal((DocumentType.Copy, TransactionType.Normal), (copy.InvoiceType, copy.TransactionType));
            Assert.Equal(plugin.Reference(order).ReferenceDocumentNumber, copy.ReferentDocumentNumber);
            Assert.Equal(new[] { "Steak|1|1200.00|1200|A" }, Items(copy.Positions));
            Assert.Contains("COPY SALE", Host.Printed.Last());
        }

        [Fact]
        public void OrganizationDetailsOnAFullyPrepaidOrderTurnThePrepaymentIntoAPayment()
        {
            var order = Order(7, 1, Line("1001", 1, 300));
            // The two prepayments, 200 and 100, cover the order's 300 in full; the zero cash
            // payment checks that an existing normal payment stays.
            order.Payments.AddRange(new[] { Paid("Cash", 0), Paid("Card", 200, prepay: true), Paid("Cash", 100, prepay: true) });
            plugin.Reset(order);
            // Answers OK to the confirmation popup; with an empty queue the stub would return
            // Cancel.
            Host.Answers.Enqueue(true);

            Host.EditOrganizationDetails(order);

            Assert.Contains("Prepayment will be removed and added as normal payment", Assert.Single(Host.Popups));
            // Payments made through the stub's AddPaymentItem have IsPrepay false, which is what
            // the converted prepayments must show, while type, sum and order stay as they were.
            Assert.Equal(new[] { "Cash 0 False", "Card 200 False", "Cash 100 False" }, order.Payments.Select(p => $"{p.Type} {p.Sum} {p.IsPrepay}"));
        }

        [Fact]
        public void TheCultureNotificationSetsThePluginsCultures()
        {
            // The thread cultures are global to the thread the tests run on, so they are saved
            // here and sent back through the notification in the finally block.
            var (culture, uiCulture) = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
            plugin.Reset();
            // With no cultures in the notification, the plug-in is expected to fall back to the
            // host terminal settings, which Host builds from Data.Culture (here it-IT) and
            // Data.UiCulture (left at its default, en-US).
            Host.Data.Culture = "it-IT";
            try
            {
                Host.ChangeCulture(new CultureInfo("de-DE"), new CultureInfo("fr-FR"));
                Assert.Equal(("de-DE", "fr-FR"), (CultureInfo.CurrentCulture.Name, CultureInfo.CurrentUICulture.Name));

                Host.ChangeCulture(null, null);
                Assert.Equal(("it-IT", "en-US"), (CultureInfo.CurrentCulture.Name, CultureInfo.DefaultThreadCurrentUICulture.Name));
            }
            finally
            {
                Host.ChangeCulture(culture, uiCulture);
            }
        }
    }
}
