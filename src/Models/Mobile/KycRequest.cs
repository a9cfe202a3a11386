/*
 * Maps a kyc_request row holding a type string and a kyc_table_id. It also holds two KycData
 * snapshots serialized as JSON (initial_data and resubmited_data), a remark and an is_submitted
 * flag.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;


[Table("kyc_request")]
public class KycRequest
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string kyc_type { get; set; }
    public long kyc_table_id { get; set; }
    [JsonField]
    public KycData initial_data { get; set; }
    [JsonField]
    public KycData resubmited_data { get; set; }
    [Column(TypeName = "varchar(512)")]
    public string remark { get; set; }
    public bool is_submitted { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }

    /// <summary>
    /// The class does not implement ICloneable, so this Clone is reached only through a KycRequest
    /// reference. The copy is shallow, so both KycData objects stay shared with the original.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
