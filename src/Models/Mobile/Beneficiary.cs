/*
 * Maps a saved account row tied to a user through user_table_id. It holds bank, branch, account
 * number and type, a nickname and a beneficiary name, all as sized varchar columns.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;

[Table("beneficiary")]
public class Beneficiary : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    /// <summary>
    /// user_table_id is a plain long. No foreign key attribute or navigation property is declared
    /// here, so the only link to a user row is the stored number.
    /// </summary>
    public long user_table_id { get; set; }
    /// <summary>
    /// This attribute belongs to bank_code; the blank line below does not detach it.
    /// </summary>
    [Column(TypeName = "varchar(32)")]

    public string bank_code { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string branch_code { get; set; }
    /// <summary>
    /// account_number is a string, so leading zeros stay as entered. varchar(32) sets only the
    /// schema width, and this class checks no length.
    /// </summary>
    [Column(TypeName = "varchar(32)")]
    public string account_number { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string account_type { get; set; }
    [Column(TypeName = "varchar(100)")]
    public string nickname { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string beneficiary_name { get; set; }

    public int locked { get; set; }
    public int edited { get; set; }

    public int disabled { get; set; }
    public int deleted { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    public object Clone() => MemberwiseClone();
}
