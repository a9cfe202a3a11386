/*
 * Maps a bank row for Entity Framework Core: country and bank codes, a name, a logo string and two
 * integer settings, plus the locked, edited, disabled and deleted int columns.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;

[Table("bank")]
public class Bank : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }

    [Column(TypeName = "varchar(32)")]
    public string country_code { get; set; }
    [Column(TypeName = "varchar(128)")]
    public string bank_code { get; set; }
    [Column(TypeName = "varchar(128)")]
    public string bank_name { get; set; }
    /// <summary>
    /// collecting_bank and fund_transfer_type are plain ints, and this class gives their values no
    /// meaning or range check.
    /// </summary>
    public int collecting_bank { get; set; }
    public int fund_transfer_type { get; set; }
    [Column(TypeName = "varchar(512)")]
    public string logo { get; set; }

    public int locked { get; set; }
    public int edited { get; set; }

    public int disabled { get; set; }
    public int deleted { get; set; }

    /// <summary>
    /// With Identity on created_at and Computed on updated_at, EF Core expects the database to fill
    /// both. EF Core does not write updated_at and rereads it after inserts and updates.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    public object Clone() => MemberwiseClone();
}
