/*
 * Holds a fixed JSON text describing the result of a signed normal-sale fiscal invoice, with its
 * tax items, counters, signature data, issuer details and a printable journal. The single constant
 * has no behaviour, so reading it yields only the raw text and turning it into objects is left to
 * the reader. The numeric and text fields agree with one another and with the journal, so code
 * that cross-checks them sees a consistent invoice.
 */
namespace Resto.Front.Api.DrabeDex.Api
{
    /// <summary>
    /// Static and without an access modifier, so it is internal: it cannot be instantiated and is
    /// visible only inside this assembly.
    /// </summary>
    static class DummyData
    {
        /// <summary>
        /// Verbatim string, so each doubled quote becomes one quote, and the
        /// backslash-r-backslash-n sequences stay as literal text that a JSON reader turns into
        /// line breaks. The values tie together. The invoiceCounter 6/16NS is
        /// transactionTypeCounter 6, totalCounter 16 and the NS extension. The invoiceNumber joins
        /// requestedBy, signedBy and totalCounter with hyphens. The total is 2 × 34.23 = 68.46. The
        /// tax amount is the 9% VAT contained in that tax-inclusive total, 68.46 × 9 / 109 ≈
        /// 5.6527, which the journal shows rounded as 5.65.
        /// </summary>
        public const string NormalSaleResult = @"
            {
              ""requestedBy"": ""WHKV8WJH"",
              ""sdcDateTime"": ""2020-12-09T01:51:43.1847161+12:00"",
              ""invoiceCounter"": ""6/16NS"",
              ""invoiceCounterExtension"": ""NS"",
              ""invoiceNumber"": ""WHKV8WJH-GFB38TO0-16"",
              ""taxItems"": [
                {
                  ""categoryType"": 0,
                  ""label"": ""A"",
                  ""amount"": 5.6527,
                  ""rate"": 9,
                  ""categoryName"": ""VAT""
                }
              ],
              ""verificationUrl"": ""https://frontendui.test.taxcore.dti.rs/v/?vl=AldIS1Y4V0pIR0ZCMzhUTzAQAAAABgAAADhyCgAAAAAAAAABdkKfRlAAAABqij704IyBt75rU5DJ4m3jgOpsTwrIGH1%2BPj2xpA2vddwxGAfP4gTWhqCZ5upW5yMziBUIa%2FzbVUhbtAHDeevopB2Spjgn5lOr97ZXWzG7Jai8G%2B%2Fu74X248lKY5%2BYJ4ABtFEhCaQNgN4QXU%2FU2DpLsuyjOiaz8AoZFLaReEBiZFiMWrtUtZtTioQn7pQB6u%2FH2bYWaTGXq5sJO7vRLK9r99YIyvweCgPLmnmOuzz363mA3TlPX%2Bov49x869TIC%2BACsqCW5SzLZax0nlNBheSNXD7vw03p7K%2BgBs31NsrBwBx4DdEAN3YMq2%2F6db2j9tiu6Vkf09WMxIsBtXIyVP6kYE6eOSCgZaz%2FeCVzeLQHvD02zWBBEOxFnQhFRiY1jNmaEbHi%2B7j91O%2FvXd47ui6qvKtYp%2BpahbbRZULW9kmqxyxbIzxhdNxH1tOPFKx8A5smljVvc1Hn8Iu6bt2IRnEespnmjha81okRxs1V2eTIcw%2FU3%2B9P9GC236XAVjLUrTJDiHS3RB58tyWgyBi10TI7p8xKfcN7JH%2B%2FJ%2FyiM6%2Bn9UCzMcwyMddwTcun%2BTofbN747so2onz2ZADSRoYjfaEWgzI7GwrjrEx6YwGba4HtzwP4aqH8DWIdiuI6ziC4jnvZN8jvwK9JNBmz9YA1c6%2BmlloiXxvhBcGlCYRwb16oLg%3D%3D"",
              ""verificationQRCode"": null,
              ""journal"": 
""          ============ FISCAL INVOICE ============\r\n
            TIN:                            HIHKLIKJ\r\n
            Company:               Fiskalizacija doo\r\n
            Store:                 Fiskalizacija doo\r\n
            Address:          Exampleton Boulevard 7\r\n
            District:                          Vinca\r\n
            Cashier TIN:                   123456789\r\n
            POS Number:                  POS2017/998\r\n
            POS Time:            08/12/2020 08:55:23\r\n
            --------------NORMAL SALE---------------\r\n
            Items\r\n
            ========================================\r\n
            Name    Price        Qty.          Total\r\n
            Sport-100 Helmet, Blue (A)              \r\n
                    34.23          2           68.46\r\n
            ----------------------------------------\r\n
            Total Purchase:                    68.46\r\n
            ----------------------------------------\r\n
            Cash:                              68.46\r\n
            ========================================\r\n
            Label        Name     Rate           Tax\r\n
            A             VAT    9.00%          5.65\r\n
            ----------------------------------------\r\n
            Total Tax:                          5.65\r\n
            ========================================\r\n
            SDC Time:            09/12/2020 01:51:43\r\n
            SDC Invoice No:     WHKV8WJH-GFB38TO0-16\r\n
            Invoice Counter:                  6/16NS\r\n
            ========================================\r\n
            ======== END OF FISCAL INVOICE =========\r\n"",
              ""messages"": ""Success"",
              ""signedBy"": ""GFB38TO0"",
              ""encryptedInternalData"": ""aoo+9OCMgbe+a1OQyeJt44DqbE8KyBh9fj49saQNr3XcMRgHz+IE1oagmebqVucjM4gVCGv821VIW7QBw3nr6KQdkqY4J+ZTq/e2V1sxuyWovBvv7u+F9uPJSmOfmCeAAbRRIQmkDYDeEF1P1Ng6S7Lsozoms/AKGRS2kXhAYmRYjFq7VLWbU4qEJ+6UAervx9m2Fmkxl6ubCTu70Syva/fWCMr8HgoDy5p5jrs89+t5gN05T1/qL+PcfOvUyAvgArKgluUsy2WsdJ5TQYXkjVw+78NN6eyvoAbN9TbKwcAceA3RADd2DKtv+nW9o/bYrulZH9PVjMSLAbVyMlT+pA=="",
              ""signature"": ""YE6eOSCgZaz/eCVzeLQHvD02zWBBEOxFnQhFRiY1jNmaEbHi+7j91O/vXd47ui6qvKtYp+pahbbRZULW9kmqxyxbIzxhdNxH1tOPFKx8A5smljVvc1Hn8Iu6bt2IRnEespnmjha81okRxs1V2eTIcw/U3+9P9GC236XAVjLUrTJDiHS3RB58tyWgyBi10TI7p8xKfcN7JH+/J/yiM6+n9UCzMcwyMddwTcun+TofbN747so2onz2ZADSRoYjfaEWgzI7GwrjrEx6YwGba4HtzwP4aqH8DWIdiuI6ziC4jnvZN8jvwK9JNBmz9YA1c6+mlloiXxvhBcGlCYRwb16oLg=="",
              ""totalCounter"": 16,
              ""transactionTypeCounter"": 6,
              ""totalAmount"": 68.46,
              ""taxGroupRevision"": 2,
              ""businessName"": ""Example Trade doo"",
              ""tin"": ""HIHKLIKJ"",
              ""locationName"": ""Example Trade doo"",
              ""address"": ""Exampleton Boulevard 7"",
              ""district"": ""Vinca"",
              ""mrc"": ""99-0100-GFB38TO0""
            }
            ";
    }
}
