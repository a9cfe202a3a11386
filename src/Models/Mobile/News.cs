/*
 * Maps a news row: a title, content up to 512 characters, an image reference, a validity window
 * and four integer state flags.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile
{
    [Table("news")]
    public class News : ICloneable
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? title { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? content { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? image { get; set; }

        /// <summary>
        /// valid_from and valid_to are plain DateTime columns that code must assign, unlike the
        /// database-set timestamps. Left unset, they hold DateTime.MinValue.
        /// </summary>
        public DateTime valid_from { get; set; }

        public DateTime valid_to { get; set; }

        public int locked { get; set; }
        public int edited { get; set; }
        public int disabled { get; set; }
        public int deleted { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy through ICloneable. Every member is a string, number or date, so nothing
        /// mutable is shared.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
