/*
 * Maps a patient record saved under a user through user_table_id. It holds title, name, mobile
 * number, email and uid as sized varchar columns, plus locked, edited, disabled and deleted int
 * columns.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;

[Table("echannelling_patient")]
public class EchannellingPatient : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    public long user_table_id { get; set; }

    [Column(TypeName = "varchar(32)")]
    public string title { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string name { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string mobile_number { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string email { get; set; }
    /// <summary>
    /// uid is kept as text in varchar(32), and no format or length check happens here.
    /// </summary>
    [Column(TypeName = "varchar(32)")]
    public string uid { get; set; }

    public int locked { get; set; }
    public int edited { get; set; }

    public int disabled { get; set; }
    public int deleted { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    /// <summary>
    /// Every field is a value type or a string, so this shallow copy is independent of the
    /// original.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
