/*
 * Maps a row of the activity_log table: log type, level, user and a description of up to 512
 * characters. The id and timestamps are set by the database.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Backend
{
    [Table("activity_log")]
    public class ActivityLog
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column("type", TypeName = "varchar(128)")]
        public string? type { get; set; }

        [Column("level", TypeName = "varchar(128)")]
        public string? level { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? user { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? description { get; set; }

        /// <summary>
        /// Marked as generated on add: if left at its default on insert, EF Core lets the database
        /// fill it and reads the value back.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        /// <summary>
        /// Marked Computed, so EF Core never writes it and only reads what the database stores.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Returns a shallow copy with the same id. Tracking both the copy and the original in one
        /// context conflicts on the key.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
