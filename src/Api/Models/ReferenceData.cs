/*
 * Holds what later invoices for one order need about earlier ones: the last invoice number and
 * time, buyer data, the accumulated positions and per-prepayment sets of payments and taxes. The
 * full constructor builds the next state from an invoice result and the previous state. The two
 * computed properties sum payments and taxes only over prepayment sets not marked storned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.DrabeDex.Api.Models
{
    class ReferenceData
    {
        public ReferenceData()
        {
        }
        /// <summary>
        /// Positions are copied into a new list before new ones are added, but PrepaymentData is
        /// the same dictionary instance as lastReference's, so changes below also show in the
        /// previous object.
        /// </summary>
        public ReferenceData(InvoiceResult invoiceResult, ReferenceData lastReference, Guid prepaymentId, InvoicesRequest invoicesRequest = null)
        {
            ReferenceDocumentNumber = invoiceResult.InvoiceNumber;
            ReferenceDate = invoiceResult.SdcDateTime;
            var lastPositions = lastReference?.ReferencePositions ?? new List<Position>();
            var positions = new List<Position>(lastPositions.Count);
            positions.AddRange(lastPositions);
            ReferencePositions = positions;
            PrepaymentData = lastReference?.PrepaymentData ?? new Dictionary<Guid, ReferenceDataSet>();
            
            ReferenceBuyerId = invoicesRequest?.BuyerId;
            ReferenceBuyersCostCenter = invoicesRequest?.BuyersCostCenter;
            
            var dataSet = new ReferenceDataSet();

            if (invoicesRequest != null)
            {
                ReferencePositions.AddRange(invoicesRequest.Positions);
                dataSet.ReferencePayments = invoicesRequest.Payments;
            }

            if (invoiceResult != null)
            {
                dataSet.ReferenceTaxes = invoiceResult.TaxItems;
            }

            // With an empty prepayment id the data set built above is dropped, and only positions
            // and header fields change.
            if(prepaymentId == Guid.Empty)
                return;

            // A second call for a prepayment id already present does not replace its set; it flags
            // it, and the computed properties below then leave it out.
            if (PrepaymentData.ContainsKey(prepaymentId))
            {
                PrepaymentData[prepaymentId].IsStorned = true;
                return;
            }
            PrepaymentData[prepaymentId] = dataSet;

        }

        public string ReferenceBuyerId { get; set; }
        public string ReferenceBuyersCostCenter { get; set; }
        public string ReferenceDocumentNumber { get; set; }
        public string ReferenceDate { get; set; }
        public List<Position> ReferencePositions { get; set; }
        public Dictionary<Guid, ReferenceDataSet> PrepaymentData { get; set; }

        public IEnumerable<Payment> ReferencePayments => PrepaymentData
            .Where(p => !p.Value.IsStorned)
            .SelectMany(p => p.Value.ReferencePayments);
        public IEnumerable<TaxItem> ReferenceTaxes => PrepaymentData
            .Where(p => !p.Value.IsStorned)
            .SelectMany(p => p.Value.ReferenceTaxes);

    }

    /// <summary>
    /// Payments and taxes default to empty lists so a new set adds nothing to SelectMany until
    /// filled.
    /// </summary>
    class ReferenceDataSet
    {
        public bool IsStorned { get; set; }
        public List<Payment> ReferencePayments { get; set; } = new List<Payment>();
        public List<TaxItem> ReferenceTaxes { get; set; } = new List<TaxItem>();
    }
}
