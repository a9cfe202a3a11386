/*
 * Declares Nextval, which returns the next long value for the sequence named by the seqType
 * string.
 */
namespace WelreRix.Services.Backend
{
    public interface ISequenceGenerator
    {
        Task<long> Nextval(string seqType);
    }
}
