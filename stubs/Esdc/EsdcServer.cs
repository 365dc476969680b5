// Stand-in for the invoice-signing device ("FR88": an E-SDC with the HTTP API v3) that the DrabeDex
// plug-in talks to; no such device can be had here. It listens on 127.0.0.1 and answers
// /api/v3/status, /api/v3/attention, /api/v3/pin and /api/v3/invoices from what it is sent: it checks
// an invoice request, counts it, computes its taxes and writes its journal. It holds no secure
// element, so nothing is signed cryptographically.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Esdc
{
    public sealed class EsdcServer : IDisposable
    {
        private const int Width = 40;
        private static readonly string[] InvoiceTypes = { "NORMAL", "PROFORMA", "COPY", "TRAINING", "ADVANCE" };
        private static readonly string[] PaymentTypes = { "Other", "Cash", "Card", "Check", "Wire transfer", "Voucher", "Mobile money" };

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, int> counters = new Dictionary<string, int>();
        private int totalCounter;

        public EsdcServer(int port)
        {
            Port = port;
        }

        public int Port { get; }
        public string Uid { get; set; } = "STUBSDC1";
        public string Pin { get; set; } = "1234";

        /// <summary>Tax label to rate in percent.</summary>
        public Dictionary<string, decimal> TaxRates { get; } = new Dictionary<string, decimal>();
        public List<string> Gsc { get; } = new List<string> { "0000" };
        public List<string> Mssc { get; } = new List<string>();
        public bool RefuseAttention { get; set; }
        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>The bodies of the invoice requests received, in order.</summary>
        public List<string> Invoices { get; } = new List<string>();

        public void Start()
        {
            // Requests are matched by their Host header: both names of this machine's loopback address.
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Prefixes.Add($"http://localhost:{Port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var path = context.Request.Url.AbsolutePath;
                var (status, answer) = Answer(path, body);
                Log.WriteLine($"{context.Request.HttpMethod} {path} {body}{Environment.NewLine}-> {(int)status} {answer}");

                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = answer.StartsWith("{") ? "application/json" : "text/plain";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (HttpStatusCode, string) Answer(string path, string body)
        {
            switch (path)
            {
                case "/api/v3/status":
                    return (HttpStatusCode.OK, Status().ToString());
                case "/api/v3/attention":
                    return RefuseAttention ? (HttpStatusCode.ServiceUnavailable, "") : (HttpStatusCode.OK, "");
                case "/api/v3/pin":
                    if (body.Trim().Trim('"') != Pin)
                        return (HttpStatusCode.OK, "2100");
                    Gsc.Remove("1500");
                    return (HttpStatusCode.OK, "0100");
                case "/api/v3/invoices":
                    Invoices.Add(body);
                    return Invoice(JObject.Load(new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None }));
                default:
                    return (HttpStatusCode.NotFound, "");
            }
        }

        /// <summary>
        /// A real E-SDC status carries more fields than these, such as its software version and
        /// last invoice number. Here the tax group id 1, the single VAT category and the validity
        /// from today are fixed, and only the rates come from TaxRates.
        /// </summary>
        private JObject Status() => new JObject
        {
            ["sdcDateTime"] = DateTimeOffset.Now,
            ["uid"] = Uid,
            ["gsc"] = new JArray(Gsc),
            ["mssc"] = new JArray(Mssc),
            ["currentTaxRates"] = new JObject
            {
                ["groupId"] = 1,
                ["validFrom"] = DateTimeOffset.Now.Date,
                ["taxCategories"] = new JArray(new JObject
                {
                    ["name"] = "VAT",
                    ["categoryType"] = 0,
                    ["taxRates"] = new JArray(TaxRates.Select(r => new JObject { ["Rate"] = r.Value, ["Label"] = r.Key })),
                    ["orderId"] = 1
                })
            }
        };

        private (HttpStatusCode, string) Invoice(JObject request)
        {
            var items = request["Items"] as JArray ?? new JArray();
            var invoiceType = (int?)request["invoiceType"] ?? 0;
            var transactionType = (int?)request["transactionType"] ?? 0;

            var errors = new JArray();
            if (invoiceType < 0 || invoiceType >= InvoiceTypes.Length)
                errors.Add(ModelError("invoiceType", "2805"));
            if (transactionType != 0 && transactionType != 1)
                errors.Add(ModelError("transactionType", "2805"));
            if (items.Count == 0)
                errors.Add(ModelError("Items", "2807"));
            for (var i = 0; i < items.Count; i++)
            {
                var labels = items[i]["labels"]?.Values<string>().ToList() ?? new List<string>();
                if (labels.Count == 0)
                    errors.Add(ModelError($"Items[{i}].Labels", "2807"));
                else if (labels.Any(l => !TaxRates.ContainsKey(l)))
                    errors.Add(ModelError($"Items[{i}].Labels", "2310"));
            }
            if ((transactionType == 1 || invoiceType == 2)
                && string.IsNullOrEmpty((string)request["referentDocumentNumber"]))
                errors.Add(ModelError("referentDocumentNumber", "2800"));
            if (errors.Count > 0)
                return (HttpStatusCode.BadRequest, new JObject { ["message"] = "The invoice request is not valid", ["modelState"] = errors }.ToString());

            var extension = InvoiceTypes[invoiceType].Substring(0, 1) + (transactionType == 1 ? "R" : "S");
            counters.TryGetValue(extension, out var kindCounter);
            counters[extension] = ++kindCounter;
            totalCounter++;

            // Prices include tax: an item's tax for a label is total x rate / (100 + the sum of its labels' rates).
            var taxes = new SortedDictionary<string, decimal>();
            foreach (var item in items)
            {
                var labels = item["labels"].Values<string>().Distinct().ToList();
                var total = (decimal)item["totalAmount"];
                var rates = labels.Sum(l => TaxRates[l]);
                foreach (var label in labels)
                {
                    taxes.TryGetValue(label, out var tax);
                    taxes[label] = tax + total * TaxRates[label] / (100 + rates);
                }
            }

            var now = DateTimeOffset.Now;
            var invoiceNumber = $"{Uid}-{Uid}-{totalCounter}";
            var counter = $"{kindCounter}/{totalCounter}{extension}";
            // A real E-SDC result also carries fields made by its secure element, such as the
            // signature, the encrypted internal data and the verification QR code. This stub
            // leaves them out, and its verification URL points back at this server rather than at
            // the tax authority's verification site.
            var result = new JObject
            {
                ["requestedBy"] = Uid,
                ["signedBy"] = Uid,
                ["sdcDateTime"] = now.ToString("o"),
                ["invoiceCounter"] = counter,
                ["invoiceCounterExtension"] = extension,
                ["invoiceNumber"] = invoiceNumber,
                ["totalCounter"] = totalCounter,
                ["transactionTypeCounter"] = kindCounter,
                ["totalAmount"] = request["totalAmount"],
                ["taxGroupRevision"] = 1,
                ["taxItems"] = new JArray(taxes.Select(t => new JObject
                {
                    ["categoryType"] = 0,
                    ["label"] = t.Key,
                    ["amount"] = Math.Round(t.Value, 4),
                    ["rate"] = TaxRates[t.Key],
                    ["categoryName"] = "VAT"
                })),
                ["verificationUrl"] = $"http://127.0.0.1:{Port}/v/?vl={Uri.EscapeDataString(invoiceNumber)}",
                ["messages"] = "Success",
                ["journal"] = Journal(request, items, InvoiceTypes[invoiceType] + (transactionType == 1 ? " REFUND" : " SALE"), taxes, now, invoiceNumber, counter)
            };
            return (HttpStatusCode.OK, result.ToString());
        }

        private string Journal(JObject request, JArray items, string kind, IDictionary<string, decimal> taxes,
            DateTimeOffset now, string invoiceNumber, string counter)
        {
            var lines = new List<string> { Title(" FISCAL INVOICE ", '=') };
            foreach (var field in new[] { ("ESIR number:", "invoiceNumber"), ("Cashier:", "cashier"), ("Buyer ID:", "buyerId"),
                         ("Ref. number:", "referentDocumentNumber"), ("Ref. time:", "referentDocumentDT") })
                if (!string.IsNullOrEmpty((string)request[field.Item2]))
                    lines.Add(Row(field.Item1, (string)request[field.Item2]));
            lines.Add(Title(kind, '-'));
            lines.Add("Items");
            lines.Add(new string('=', Width));
            lines.Add("Name    Price        Qty.          Total");
            foreach (var item in items)
            {
                lines.Add($"{item["name"]} ({string.Join(", ", item["labels"].Values<string>())})");
                lines.Add(((string)item["unitPrice"]).PadLeft(13) + Money(item["quantity"]).PadLeft(11) + Money(item["totalAmount"]).PadLeft(16));
            }
            lines.Add(new string('-', Width));
            lines.Add(Row(kind.EndsWith("REFUND") ? "Total Refund:" : "Total Purchase:", Money(request["totalAmount"])));
            lines.Add(new string('-', Width));
            foreach (var payment in request["payment"] as JArray ?? new JArray())
                lines.Add(Row(PaymentType((string)payment["paymentType"]) + ":", Money(payment["amount"])));
            lines.Add(new string('=', Width));
            lines.Add("Label        Name     Rate           Tax");
            foreach (var tax in taxes)
                lines.Add(tax.Key.PadRight(9) + "VAT".PadLeft(8) + (TaxRates[tax.Key].ToString("0.00", CultureInfo.InvariantCulture) + "%").PadLeft(9) + Money(tax.Value).PadLeft(14));
            lines.Add(new string('-', Width));
            lines.Add(Row("Total Tax:", Money(taxes.Values.Sum())));
            lines.Add(new string('=', Width));
            lines.Add(Row("SDC Time:", now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)));
            lines.Add(Row("SDC Invoice No:", invoiceNumber));
            lines.Add(Row("Invoice Counter:", counter));
            lines.Add(new string('=', Width));
            lines.Add(Title(" END OF FISCAL INVOICE ", '='));
            return string.Join("\r\n", lines) + "\r\n";
        }

        private static JObject ModelError(string property, string code) =>
            new JObject { ["property"] = property, ["errors"] = new JArray(code) };

        private static string PaymentType(string code) =>
            int.TryParse(code, out var i) && i >= 0 && i < PaymentTypes.Length ? PaymentTypes[i] : code;

        private static string Money(JToken value) => Money((decimal?)value ?? 0);

        private static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        private static string Row(string left, string right) => left + " " + right.PadLeft(Width - left.Length - 1);

        private static string Title(string text, char fill) =>
            text.PadLeft((Width + text.Length) / 2, fill).PadRight(Width, fill);
    }
}
