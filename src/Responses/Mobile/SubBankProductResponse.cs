namespace WelreRix.Responses.Mobile
{
    /// <summary>
    /// A product of a bank in the top-up list; nothing fills it yet.
    /// </summary>
    internal class SubBankProductResponse
    {
    }
}
