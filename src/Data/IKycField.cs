/*
 * Pairs each KYC entry's value with an approved flag, and takes a new value only while the entry
 * is unapproved. IKycField exposes title and approved without the type argument, so reflection
 * code can read the flags.
 */
namespace WelreRix.Data
{
    public interface IKycField
    {
        string title { get; }
        bool approved { get; }
    }

    public class KycField<T> : IKycField
    {
        public string title { get; set; }
        public T value { get; set; }
        public bool approved { get; set; }

        /// <summary>
        /// A shallow copy: title, value and approved are copied, and a reference-type value is
        /// shared with the source.
        /// </summary>
        public KycField<T> Clone() => (KycField<T>)MemberwiseClone();

        /// <summary>
        /// A null submission clears the value to default even when the entry is approved.
        /// </summary>
        public void SaveFromData(KycField<T> data)
        {
            if (data == null)
            {
                value = default;
                return;
            }
            if (!approved)
                value = data.value;
        }

        /// <summary>
        /// The approved check reads this instance, but the result is written to field. Callers pass
        /// the same object, so both refer to one entry.
        /// </summary>
        public void SaveImageFromData(KycField<string> data, ref KycField<string> field, string rootPath, string savePath, string fileName)
        {
            if (data == null)
            {
                field.value = null;
                return;
            }
            if (!approved)
                field.value = ApplicationCore.Common.Utils.SupportUtils.SaveBase64AsImage(data.value, rootPath, savePath, fileName);
        }
    }
}
