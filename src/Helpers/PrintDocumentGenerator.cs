/*
 * Turns the fiscal service's text journal into printer markup. Each journal line becomes a
 * left-aligned element, and the verification URL goes in as a QR code just before the last line.
 */
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.DrabeDex.Api.Models;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Resto.Front.Api.DrabeDex.Helpers
{
    static class PrintDocumentGenerator
    {
        private const string defaultTag = "left";
        internal static Document GenerateDocument(InvoiceResult invoiceResult)
        {
            Document document = new Document
            {
                Markup = new XElement("doc", GetRender(invoiceResult))
            };

            return document;
        }

        private static IEnumerable<XElement> GetRender(InvoiceResult invoiceResult)
        {
            Log.Info("GetRenderFromFR88");
            // Lines are trimmed one by one, which also drops any '\r' before '\n'; e.g. "A\nB\nC"
            // yields left A, left B, the QR code, then left C.
            var lines = invoiceResult.Journal.Trim().Split('\n');
            for (var i = 0; i < lines.Length - 1; i++)
            {
                var line = lines[i];
                yield return new XElement(defaultTag, line.Trim());
            }
            yield return new XElement("qrcode", invoiceResult.VerificationUrl);
            
            yield return new XElement(defaultTag, lines[lines.Length-1].Trim());

        }       
    }
}
