/*
 * Maps a sequence_data row that stores a title with start, end, current and increment long values.
 * Nothing here advances current or checks it against start and end.
 */
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Transaction;

[Table("sequence_data")]
public class SequenceData : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    /// <summary>
    /// This attribute applies to title despite the blank line under it.
    /// </summary>
    [Column(TypeName = "varchar(128)")]

    public string title { get; set; }
    public long start { get; set; }
    public long end { get; set; }
    public long current { get; set; }
    public long increment { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    public object Clone() => MemberwiseClone();



}
