/*
 * Maps a mobile_app_version row: a version string, a platforms string list stored as JSON, a
 * force_update int and locked, disabled and deleted flags.
 */
using WelreRix.Data;
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile;


[Table("mobile_app_version")]
public class MobileAppVersion : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    [JsonField]
    [Column(TypeName = "json")]
    public List<string> platforms { get; set; }
    /// <summary>
    /// version is plain text in varchar(32). Nothing here parses or compares versions, so any
    /// ordering is left to the caller.
    /// </summary>
    [Column(TypeName = "varchar(32)")]
    public string version { get; set; }
    public int force_update { get; set; }

    public int locked { get; set; }
    public int disabled { get; set; }

    public int deleted { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    /// <summary>
    /// The shallow copy shares the same platforms list with the original.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
