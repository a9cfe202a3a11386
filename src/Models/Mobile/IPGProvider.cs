/*
 * Maps a provider row with bank code, name and logo. It stores rates for visa, mastercard and amex
 * cards and a refund_commission, all as doubles that this class does not apply.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;

[Table("ipg_provider")]
public class IPGProvider : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }

    /// <summary>
    /// This column has the same type and width as provider_bank_code in IPGCurrency, but no
    /// relation between the two tables is declared here.
    /// </summary>
    [Column(TypeName = "varchar(32)")]
    public string provider_bank_code { get; set; }
    [Column(TypeName = "varchar(128)")]
    public string provider_bank_name { get; set; }
    [Column(TypeName = "varchar(512)")]
    public string provider_logo { get; set; }
    public double ipg_rate_visa { get; set; }
    public double ipg_rate_mastercard { get; set; }
    public double ipg_rate_amex { get; set; }
    public double refund_commission { get; set; }

    public int locked { get; set; }
    public int disabled { get; set; }
    public int deleted { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    /// <summary>
    /// All fields are value types or strings, so this shallow copy is fully independent.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
