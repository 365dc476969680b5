/*
 * Prints a fiscal invoice result as printer markup: the journal text line by line, with the
 * verification QR code placed before its final line. PrintInvoice picks a printer and hands it the
 * markup built by GenerateDocument.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using Resto.Front.Api.DrabeDex.Extension;
using Resto.Front.Api.DrabeDex.Api.Models;

namespace Resto.Front.Api.DrabeDex.Services.DocumentPrinter {

    public class DocumentPrinter : IDocumentPrinter {
        private const string defaultTag = "left";

        public void PrintInvoice(OrderWrapper order, InvoiceResult invoiceResult) {
            // Prefers the bill printer for the order's first section, falling back to the receipt
            // cheque printer; with neither, nothing is printed.
            var printerQueueRef = PluginContext.Operations.TryGetBillPrinter(order?.GetFirstSectionOrDefault(), true)
                                  ?? PluginContext.Operations.TryGetReceiptChequePrinter(true);
            if (printerQueueRef == null) {
                return;
            }

            PluginLog.DebugInfo(PluginContext.Log, $"printing document: {order.Id}");
            PluginContext.Operations.Print(printerQueueRef, GenerateDocument(invoiceResult), false);
        }

        private Document GenerateDocument(InvoiceResult invoiceResult) {
            var document = new Document {
                Markup = new XElement("doc", GetRender(invoiceResult))
            };
            return document;
        }

        private static IEnumerable<XElement> GetRender(InvoiceResult invoiceResult)
        {
            PluginLog.StartMethod(PluginContext.Log);
            // The outer Trim drops trailing newlines so the last element is real text; "A\nB\nC"
            // yields left A, left B, qrcode, then left C.
            var lines = invoiceResult.Journal.Trim().Split('\n');
            for (var i = 0; i < lines.Length - 1; i++)
            {
                var line = lines[i];
                // The per-line Trim also removes carriage returns left over from CRLF line ends.
                yield return new XElement(defaultTag, line.Trim());
            }
            yield return new XElement("qrcode", invoiceResult.VerificationUrl);

            yield return
                new XElement(defaultTag,
                    lines[lines.Length - 1].Trim()); // the QRcode's last row requires no additional tag
            PluginLog.FinishMethod(PluginContext.Log);
        }
    }
}
