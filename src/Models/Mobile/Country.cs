/*
 * Maps a country row holding a name, a code of up to five characters, a dial code and an icon
 * string.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;

[Table("country")]
public class Country : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Id { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string name { get; set; }
    [Column(TypeName = "varchar(5)")]
    public string code { get; set; }
    [Column(TypeName = "varchar(64)")]
    public string dial_code { get; set; }
    [Column(TypeName = "varchar(512)")]
    public string icon { get; set; }

    /// <summary>
    /// The as Country cast does not change the object return type, so callers still cast the
    /// shallow copy themselves.
    /// </summary>
    public object Clone() => MemberwiseClone() as Country;

}
