/*
 * Maps a row that pairs a provider_bank_code with a currency_code. It stores transaction and
 * settlement rates, a bank charge, a convenience fee and min and max values as doubles.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;

[Table("ipg_currency")]
public class IPGCurrency : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }

    [Column(TypeName = "varchar(32)")]
    public string provider_bank_code { get; set; }
    [Column(TypeName = "varchar(10)")]
    public string currency_code { get; set; }
    /// <summary>
    /// These are binary doubles, so values such as 0.1 are stored inexactly. The class neither
    /// checks min_value against max_value nor uses the rates.
    /// </summary>
    public double transaction_rate { get; set; }
    public double settlement_rate { get; set; }
    public double bank_charge { get; set; }
    public double convenience_fee { get; set; }
    public double min_value { get; set; }
    public double max_value { get; set; }


    /// <summary>
    /// Unlike Bank or Advertisement, this model has no edited column, only locked, disabled and
    /// deleted.
    /// </summary>
    public int locked { get; set; }
    public int disabled { get; set; }
    public int deleted { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    public object Clone() => MemberwiseClone();
}
