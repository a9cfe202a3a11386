/*
 * Maps a security_question row that holds one question in three text columns, question_en,
 * question_si and question_tm, each up to 512 characters. The id and timestamps are set by the
 * database.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile
{
    [Table("security_question")]
    public class SecurityQuestion : ICloneable
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? question_en { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? question_si { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? question_tm { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy; strings are immutable, so sharing them is harmless.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
