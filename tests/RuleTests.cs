using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DrabeDex.Api.Enums;
using Resto.Front.Api.DrabeDex.Api.EqualityComparers;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.PositionFactory;
using Resto.Front.Api.DrabeDex.Properties;
using Resto.Front.Api.DrabeDex.Resources;
using Resto.Front.Api.DrabeDex.Services.Cfg;
using Resto.Front.Api.DrabeDex.Services.Http;
using Resto.Front.Api.DrabeDex.Services.VatManager;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Stub;
using Xunit;
using static Resto.Front.Api.DrabeDex.Tests.TestData;
using ReferenceData = Resto.Front.Api.DrabeDex.Services.ReferenceManager.ReferenceData;

namespace Resto.Front.Api.DrabeDex.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    [Collection(PluginCollection.Name)]
    public class RuleTests
    {
        private readonly PluginFixture plugin;

        public RuleTests(PluginFixture plugin)
        {
            this.plugin = plugin;
        }

        private Host Host => plugin.Host;

        private static T Service<T>() => DIContainer.Instance.ServiceHost.Services.GetService<T>();

        [Fact]
        public void PositionsMergeEqualLinesAndDropZeroSumsWithGtinsPaddedToEightDigits()
        {
            var giftBox = Line("5001", 1, 0, new ModifierItem { Product = "2001", Amount = 1, Price = 100, ResultSum = 100 });
            var steak = Line("1002", 1, 1200, new ModifierItem { Product = "2001", Amount = 1, Price = 100, ResultSum = 100 },
                new ModifierItem { Product = "2002", Amount = 1, Price = 0, ResultSum = 0 });
            var juice = Line("1003", 2, 300);
            juice.TaxPercent = 10;
            var order = Order(1, 1, Line("1001", 1, 300), giftBox, steak, Line("1001", 1, 300), juice, Line("12345678", 1, 500));
            order.Services.Add(new ServiceItem { Service = "3001", Price = 200, Cost = 150, ResultSum = 150 });
            order.Compounds.Add(new CompoundItem
            {
                Amount = 2,
                Primary = new CompoundComponent { Product = "4001", Cost = 450, ResultSum = 400 },
                CommonModifiers = { new ModifierItem { Product = "2001", Amount = 1, Price = 100, ResultSum = 100 } }
            });
            plugin.Reset(order);

            var positions = Service<IPositionFactory>().FromItems(((IOrder)order).Items).ToList();

            Assert.Equal(new[]
            {
                "Soup|2|300.00|600|B", "Steak|1|1200.00|1200|A", "Cheese|1|100.00|100|A", "Juice|2|150.00|300|B", "Wine|1|500.00|500|A",
                "Delivery|1|200.00|150|A", "Pizza half|2|200.00|400|B", "Cheese|1|100.00|100|A"
            }, Items(positions));
            Assert.Equal(new[] { "00001001", "00001002", "00002001", "00001003", "12345678", "00003001", "00004001", "00002001" },
                positions.Select(p => p.Gtin));
            var noModifiers = new ProductItem { Product = "1001", Price = 300, Modifiers = null };
            Assert.True(new ProductItemComparer().Equals(noModifiers, new ProductItem { Product = "1001", Price = 300, Modifiers = null }));
        }

        [Theory]
        [InlineData("5001", null)]
        [InlineData("1001", 7)]
        public void AVatLabelThatNoSettingMapsFallsBackToTheDefault(string product, int? percent)
        {
            plugin.Reset();

            Assert.Equal("A", Service<IVatManager>().GetVatLabel(Host.Product(product), percent));
        }

        [Fact]
        public void ClosingAnOrderPrepaidBeyondItsSumZeroesThePaymentsAndReversesTheSurplus()
        {
            var order = Order(2, 1, Line("1001", 2, 600), Line("1003", 2, 400));
            order.Payments.Add(Paid("Cash", 1200, PaymentStatus.Pending, prepay: true));
            plugin.Reset(order);
            Host.PrintCheque(Advance(order, 1200, Advance1, Sale("1001", 1200, ChequeTransferType.Prepay)));
            order.Payments[0].Status = PaymentStatus.Processed;

            Host.PrintCheque(Cheque(order, 1000, Pay("Cash", 1000)));

            var requests = plugin.Requests;
            Assert.Equal(3, requests.Count);
            var invoice = requests[1];
            Assert.Equal((DocumentType.Normal, 1000m, 109.0909m, 0m), (invoice.InvoiceType, invoice.Options.AdvanceAmount, invoice.Options.AdvanceTaxAmount, invoice.Options.RemainingAmount));
            Assert.Equal(new[] { "0|1" }, Payments(invoice));
            var surplus = requests[2];
            Assert.Equal((DocumentType.Advance, TransactionType.Refund, 200m), (surplus.InvoiceType, surplus.TransactionType, surplus.TotalAmount));
            Assert.Equal(new[] { "Prepayment|1|200.00|200|B" }, Items(surplus.Positions));
            Assert.Equal(new[] { "200|1" }, Payments(surplus));
        }

        [Fact]
        public void AFullReversalReturnsEachPaymentTypeOnlyItsShareOfTheOrder()
        {
            var order = Order(9, 1, Line("1002", 1, 1000));
            plugin.Reset(order);
            var advance = Advance(order, 1000, Advance1, Sale("1002", 1000, ChequeTransferType.Prepay));
            advance.CashPayments[0].Sum = 600;
            advance.CardPayments.Add(Pay("Card", 400));
            Host.PrintCheque(advance);
            order.Payments.Add(Paid("Cash", 1000, prepay: true));

            Host.PrintCheque(Cheque(order, 1000, Pay("Cash", 1000)));

            Assert.Equal(new[] { "600|1", "400|2" }, Payments(plugin.Requests[1]));
        }

        [Fact]
        public void AFullReversalWithoutReferenceDataIsLeftToTheDeviceToRefuse()
        {
            var order = Order(10, 1, Line("1001", 1, 300));
            order.Payments.Add(Paid("Cash", 300, prepay: true));
            plugin.Reset(order);
            Host.AddOrUpdateCustomData("PrepaymentRefunded_" + order.Id, "False");

            var error = Assert.Throws<PaymentActionFailedException>(() => Host.PrintCheque(Cheque(order, 300, Pay("Cash", 300))));

            Assert.Contains("2800 - ", error.Message);
            Assert.Empty(Assert.Single(plugin.Requests).Payments);
        }

        [Fact]
        public void TwoPrepaymentsAreReversedInPartFromTheClosingChequesSalesAndPayments()
        {
            var order = Order(3, 1, Line("1002", 1, 1200), Line("1001", 1, 300));
            plugin.Reset(order);
            foreach (var (sum, id) in new[] { (600m, Advance1), (400m, Advance2) })
            {
                order.Payments.Add(Paid("Cash", sum, PaymentStatus.Pending, prepay: true));
                Host.PrintCheque(Advance(order, sum, id, Sale("1002", sum, ChequeTransferType.Prepay)));
                order.Payments.Last().Status = PaymentStatus.Processed;
            }
            order.Payments.Add(Paid("Cash", 500));
            var closing = Cheque(order, 1500, Pay("Cash", 300));
            closing.CardPayments.Add(Pay("Voucher", 200));
            closing.Sales.AddRange(new[] { Sale("1002", 1200), Sale("1001", 300) });

            Host.PrintCheque(closing);

            var reversal = plugin.Requests[2];
            Assert.Equal((DocumentType.Advance, TransactionType.Refund, 1500m), (reversal.InvoiceType, reversal.TransactionType, reversal.TotalAmount));
            Assert.Equal(new[] { "Prepayment|1|1500.00|1500|A,B" }, Items(reversal.Positions));
            Assert.Equal(new[] { "300|1", "200|0" }, Payments(reversal));
            Assert.Equal(DocumentType.Normal, plugin.Requests[3].InvoiceType);
            Assert.Equal(new[] { "300|1", "200|0" }, Payments(plugin.Requests[3]));
        }

        [Fact]
        public void ARefundOfAClosedSessionsOrderTakesThePastOrdersItemsAndItsSale()
        {
            var order = Order(4, 1, Line("1002", 1, 1200), Line("1001", 2, 600));
            order.Payments.AddRange(new[] { Paid("Cash", 1000), Paid("Card", 800) });
            plugin.Reset(order);
            Host.PrintCheque(Cheque(order, 1800, Pay("Cash", 1000), Pay("Card", 800)));
            var sale = plugin.Reference(order);
            Host.Data.Orders.Remove(order);
            Host.Data.PastOrders.Add(order);
            var refund = new ChequeTask { OrderId = Guid.NewGuid(), IsRefund = true, ResultSum = 1800, CashPayments = { Pay("Cash", 1800) } };

            Host.PrintCheque(refund, order.Id);
            Assert.False(Api.ReferenceDataManager.GetOrderCloseData(refund));

            var request = plugin.Requests.Last();
            Assert.Equal(TransactionType.Refund, request.TransactionType);
            Assert.Equal(sale.ReferenceDocumentNumber, request.ReferentDocumentNumber);
            Assert.Equal(new[] { "Steak|1|1200.00|1200|A", "Soup|2|300.00|600|B" }, Items(request.Positions));
            Assert.Equal(new[] { "1000|1", "800|2" }, Payments(request));
            Assert.StartsWith("printed on Receipt printer:", Host.Printed.Last());
        }

        [Theory]
        [InlineData("Refunded Pending", false, "")]
        [InlineData("Processed", true, "Normal Refund")]
        [InlineData("Processed", false, "")]
        public void APrepaidOrderIsInvoicedOnlyWhenItsPrepaymentsAllowIt(string prepaymentStatuses, bool isRefund, string invoices)
        {
            var order = Order(5, 1, Line("1002", 1, 700), Line("1001", 1, 300));
            order.Payments = prepaymentStatuses.Split(' ')
                .Select(s => Paid("Cash", 500, (PaymentStatus)Enum.Parse(typeof(PaymentStatus), s), prepay: true))
                .Append(Paid("Cash", 500)).ToList();
            plugin.Reset(order);
            Host.AddOrUpdateCustomData("RefData_" + order.Id, "{\"ReferenceDocumentNumber\":\"STUBSDC1-STUBSDC1-1\"}");
            Host.AddOrUpdateCustomData("PrepaymentRefunded_" + order.Id, "True");
            var cheque = Cheque(order, order.ResultSum, Pay("Cash", order.ResultSum));
            cheque.IsRefund = isRefund;

            Host.PrintCheque(cheque);

            Assert.Equal(invoices, string.Join(" ", plugin.Requests.Select(r => $"{r.InvoiceType} {r.TransactionType}")));
            Assert.Equal(invoices.Length > 0 ? 1 : 0, Host.Printed.Count);
        }

        [Fact]
        public void AChequeFailsOnAClosedOrOverlongCafeSessionOrAnUnreachableDevice()
        {
            var order = Order(6, 1, Line("1001", 1, 300));
            plugin.Reset(order);
            var cheque = Cheque(order, 300, Pay("Cash", 300));

            Host.Data.CafeSessionOpenedHoursAgo = null;
            Assert.Equal(Language.CafeSessionIsClosedError, Assert.Throws<DeviceException>(() => Host.PrintCheque(cheque)).Message);
            Host.Data.CafeSessionOpenedHoursAgo = 24.1;
            Assert.Equal(Language.TooLongCafeSessionError, Assert.Throws<DeviceException>(() => Host.PrintCheque(cheque)).Message);
            Host.Data.CafeSessionOpenedHoursAgo = 23.9;
            plugin.Device.RefuseAttention = true;
            Assert.Equal("FR88: cannot reach service", Assert.Throws<PaymentActionFailedException>(() => Host.PrintCheque(cheque)).Message);
            var closedPort = PluginFixture.StartDevice();
            closedPort.Dispose();
            Settings.Default["Port"] = closedPort.Port;
            try
            {
                var client = new HttpAPIClient(new HttpClient(), new SettingsService());
                Assert.Throws<DeviceException>(() => client.SendRequest<InvoiceResult, InvoicesRequest>("/api/v3/invoices", HttpMethod.Post));
            }
            finally
            {
                Settings.Default["Port"] = plugin.Device.Port;
            }

            Assert.Empty(plugin.Requests);
            Assert.Empty(Host.Printed);
        }

        [Fact]
        public void TheCopyButtonDoesNothingWhenCancelledAndSaysSoForAnUnknownNumber()
        {
            plugin.Reset(Order(7, 1, Line("1001", 1, 300)));

            Host.Answers.Enqueue(null);
            Host.PressPluginsMenuButton("cyveTia cheque copy");
            Host.Answers.Enqueue(99);
            Host.PressPluginsMenuButton("cyveTia cheque copy");

            Assert.Equal("error popup: Order not found", Host.Popups.Last());
            Assert.Empty(plugin.Requests);
            Assert.Empty(Host.Printed);
        }

        [Theory]
        [InlineData(300, false, 1)]
        [InlineData(100, true, 0)]
        public void OrganizationDetailsLeaveThePrepaymentWhenCancelledOrPrepaidInPart(decimal prepaid, bool ok, int popups)
        {
            var order = Order(8, 1, Line("1001", 1, 300));
            order.Payments.Add(Paid("Card", prepaid, prepay: true));
            plugin.Reset(order);
            Host.Answers.Enqueue(ok);

            Host.EditOrganizationDetails(order);

            Assert.Equal(popups, Host.Popups.Count);
            Assert.True(Assert.Single(order.Payments).IsPrepay);
        }

        [Theory]
        [InlineData("2210", null, "2210 - SE Locked")]
        [InlineData("0000", "1300", "1300 - Smart Card is not present")]
        public void AnErrorStatusOfTheDeviceStopsTheStart(string gsc, string mssc, string decoded)
        {
            var device = PluginFixture.StartDevice();
            device.Gsc[0] = gsc;
            if (mssc != null)
                device.Mssc.Add(mssc);

            var start = PluginFixture.StartIsolated(device);
            device.Dispose();

            Assert.True(start.ShutDown);
            Assert.StartsWith("Status check failed.", Assert.Single(start.Messages));
            Assert.Contains(decoded, start.Log);
            Assert.Equal(0, start.Processors);
        }

        [Fact]
        public void ReferenceDataAccumulatesPositionsAndTakesAKnownPrepaymentAsItsReversal()
        {
            InvoicesRequest Request(string name) => new InvoicesRequest
            {
                Positions = new List<Position> { new Position { Name = name } },
                Payments = new List<Payment> { new Payment { Amount = 100, PaymentType = "1" } }
            };
            InvoiceResult Result(string number) => new InvoiceResult { InvoiceNumber = number, TaxItems = new List<TaxItem> { new TaxItem { Amount = 10 } } };

            var advance = new ReferenceData(Result("1"), null, Advance1, Request("Prepayment"));
            var sale = new ReferenceData(Result("2"), advance, Guid.Empty, Request("Soup"));
            Assert.Equal("2", sale.ReferenceDocumentNumber);
            Assert.Equal(new[] { "Prepayment", "Soup" }, sale.ReferencePositions.Select(p => p.Name));
            Assert.Equal((100m, 10m), (sale.ReferencePayments.Sum(p => p.Amount), sale.ReferenceTaxes.Sum(t => t.Amount)));

            var reversal = new ReferenceData(Result("3"), sale, Advance1);

            Assert.Empty(reversal.ReferencePayments);
            Assert.Empty(reversal.ReferenceTaxes);
        }

        [Fact]
        public void AnUnknownStatusCodeIsNamedWithTheDefaultDescription()
        {
            Assert.Equal("9999 - Unknown status. Status description unavailable", StatusDescriptions.StatusMessage("9999"));
        }
    }
}
