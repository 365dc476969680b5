namespace Resto.Front.Api.DrabeDex.Api.Enums
{
    /// <summary>
    /// Transaction type, sent to the device by its number.
    /// </summary>
    internal enum TransactionType
    {
        Normal = 0,
        Refund = 1
    }
}
