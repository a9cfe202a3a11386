/*
 * Maps a currency row with display symbols and names and a code. The decimal_digits and rounding
 * values are stored here but never applied to any amount.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;

[Table("currency")]
public class Currency : ICloneable
{
    /// <summary>
    /// Id here is an int, unlike the long keys of every other model in this set.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string symbol { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string name { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string symbol_native { get; set; }
    public int decimal_digits { get; set; }
    public double rounding { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string code { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string name_plural { get; set; }
    /// <summary>
    /// Every field is a value type or a string, so this shallow copy can be changed without
    /// affecting the original.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
