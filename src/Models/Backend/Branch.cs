/*
 * Maps a row of the branch table: a code, a name, an address up to 256 characters and four integer
 * state flags. The id and timestamps are set by the database.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Backend
{
    [Table("branch")]
    public class Branch : ICloneable
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? branch_code { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? branch_name { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? address { get; set; }

        /// <summary>
        /// The four flags are plain int columns, not bools, so any nonzero value is possible.
        /// </summary>
        public int locked { get; set; }
        public int edited { get; set; }
        public int disabled { get; set; }
        public int deleted { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy through ICloneable. All members are strings, numbers or dates, so the copy
        /// shares no mutable state with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
