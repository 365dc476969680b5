/*
 * Holds the reference state of an order's last fiscal invoice: its number, date, buyer fields, the
 * positions gathered so far, and sets of payments and taxes keyed by prepayment id. Each new
 * instance is built from an invoice result and the previous ReferenceData, and it carries over
 * that instance's positions and prepayment entries. When a prepayment id is seen a second time,
 * its set is flagged storned, and ReferencePayments and ReferenceTaxes then skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;

namespace Resto.Front.Api.DrabeDex.Services.ReferenceManager
{
    internal class ReferenceData
    {
        /// <summary>
        /// Leaves all properties null; JsonConvert.DeserializeObject in ReferenceDataManager fills
        /// them from the stored JSON.
        /// </summary>
        public ReferenceData()
        {
        }

        public ReferenceData(
            InvoiceResult invoiceResult,
            ReferenceData lastReference,
            Guid prepaymentId,
            InvoicesRequest invoicesRequest = null)
        {
            ReferenceDocumentNumber = invoiceResult.InvoiceNumber;
            ReferenceDate = invoiceResult.SdcDateTime;
            // Copies the previous positions into a new list, so the AddRange below does not change
            // lastReference's list.
            ReferencePositions = new List<Position>(lastReference?.ReferencePositions ?? new List<Position>());
            // The dictionary is reused rather than copied, so marking an entry storned below also
            // changes it in lastReference.
            PrepaymentData = lastReference?.PrepaymentData ?? new Dictionary<Guid, ReferenceDataSet>();
            ReferenceBuyerId = invoicesRequest?.BuyerId;
            ReferenceBuyersCostCenter = invoicesRequest?.BuyersCostCenter;
            var data = new ReferenceDataSet();
            if (invoicesRequest != null)
            {
                ReferencePositions.AddRange(invoicesRequest.Positions);
                data.ReferencePayments = invoicesRequest.Payments;
            }

            if (invoiceResult != null)
            {
                data.ReferenceTaxes = invoiceResult.TaxItems;
            }

            // With an empty prepayment id, the data set built above is dropped, and only the
            // header fields and positions are updated.
            if (prepaymentId == Guid.Empty)
            {
                return;
            }

            // A repeated id keeps the first data set and only flags it, so its payments and taxes
            // drop out of ReferencePayments and ReferenceTaxes; the new invoice's payments and
            // taxes are not stored.
            if (PrepaymentData.ContainsKey(prepaymentId))
            {
                PrepaymentData[prepaymentId].IsStorned = true;
            }
            else
            {
                PrepaymentData[prepaymentId] = data;
            }
        }

        public string ReferenceBuyerId { get; set; }

        public string ReferenceBuyersCostCenter { get; set; }

        public string ReferenceDocumentNumber { get; set; }

        public string ReferenceDate { get; set; }

        public List<Position> ReferencePositions { get; set; }

        public Dictionary<Guid, ReferenceDataSet> PrepaymentData { get; set; }

        /// <summary>
        /// Flattens the payments of every prepayment set that is not flagged storned, in dictionary
        /// order.
        /// </summary>
        public IEnumerable<Payment> ReferencePayments => PrepaymentData
            .Where(p => !p.Value.IsStorned)
            .SelectMany(p => p.Value.ReferencePayments);

        public IEnumerable<TaxItem> ReferenceTaxes => PrepaymentData
            .Where(p => !p.Value.IsStorned)
            .SelectMany(p => p.Value.ReferenceTaxes);
    }

    internal class ReferenceDataSet
    {
        public bool IsStorned { get; set; }

        public List<Payment> ReferencePayments { get; set; } = new List<Payment>();

        public List<TaxItem> ReferenceTaxes { get; set; } = new List<TaxItem>();
    }
}
