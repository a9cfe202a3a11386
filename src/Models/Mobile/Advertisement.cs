/*
 * Maps one advertisement row for Entity Framework Core. It holds a title, a validity window, int
 * flag columns, and the countries and images lists, each stored as JSON in a single column. Clone
 * makes a shallow copy.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;

[Table("advertisement")]
public class Advertisement : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    [Column(TypeName = "varchar(128)")]
    public string title { get; set; }
    /// <summary>
    /// JsonField makes the converter serialize the whole list into this one json column, so the
    /// list is stored as text in the row itself.
    /// </summary>
    [JsonField]
    [Column(TypeName = "json")]
    public List<string> countries { get; set; }
    public DateTime valid_from { get; set; }
    public DateTime valid_to { get; set; }
    [JsonField]
    [Column(TypeName = "json")]
    public List<AddImage> images { get; set; }
    public int locked { get; set; }
    public int edited { get; set; }

    public int disabled { get; set; }
    public int deleted { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    /// <summary>
    /// MemberwiseClone copies references, so a clone shares the same countries and images lists as
    /// the original. Changing a list through one object shows in the other.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
