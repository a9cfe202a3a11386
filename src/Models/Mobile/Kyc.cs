/*
 * Maps a kyc row that links a user_table_id and a kyc_request_id to a KycData object and a status
 * string.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;

[Table("kyc")]
public class Kyc : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    public long user_table_id { get; set; }
    public long kyc_request_id { get; set; }
    /// <summary>
    /// JsonField stores the whole KycData object as serialized text. No Column type is given, so
    /// the column type is left to the provider's default mapping.
    /// </summary>
    [JsonField]
    public KycData data { get; set; }
    public string status { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    public object Clone() => MemberwiseClone();

}
