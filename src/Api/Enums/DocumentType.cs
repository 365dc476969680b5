namespace Resto.Front.Api.DrabeDex.Api.Enums
{
    /// <summary>
    /// Invoice type, sent to the device by its number.
    /// </summary>
    internal enum DocumentType
    {
        Normal = 0,
        Copy = 2,
        Advance = 4
    }
}
