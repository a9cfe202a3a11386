/*
 * Maps a row of change_request, which records a proposed change. It holds two JSON snapshots of
 * the record, the pending action, the id of the targeted record, the branch and user that
 * requested it, and who authenticated it with which action.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Backend
{
    [Table("change_request")]
    public class ChangeRequest
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? type { get; set; }

        /// <summary>
        /// Kept as raw JSON text in a string, so callers serialize and parse it themselves. The
        /// json column type makes MySQL reject malformed text.
        /// </summary>
        [Column(TypeName = "json")]
        public string? original_record { get; set; }

        [Column(TypeName = "json")]
        public string? new_record { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? pending_action { get; set; }

        /// <summary>
        /// A plain int with no foreign key, so nothing here ties it to any table.
        /// </summary>
        public int original_id { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? requested_branch_code { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? requested_by { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? authenticated_by { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? auth_action { get; set; }
        
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
