/*
 * Maps a backend user row. It holds identity and contact fields, a branch code, a role id,
 * password and token text, a reset-password value, a login-attempt counter, a visibility value and
 * four integer state flags.
 */
using Microsoft.Extensions.Primitives;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Backend
{
    [Table("user")]
    public class User
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(64)")]
        public string? type { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? name { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? email { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? contact { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? username { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? branch_code { get; set; }

        /// <summary>
        /// A long that matches the type of Role.id, but no foreign key is declared here.
        /// </summary>
        public long role { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? password { get; set; }

        /// <summary>
        /// Stored as unbounded text, unlike the length-limited columns around it.
        /// </summary>
        [Column(TypeName = "text")]
        public string? token { get; set; }

        public int resetpw { get; set; }
        public int login_attempts { get; set; }

        /// <summary>
        /// DefaultValue comes from System.ComponentModel and is not used by EF Core as a column
        /// default. A User built in code has visible 0 unless it is set.
        /// </summary>
        [DefaultValue(1)]
        public int visible { get; set; }

        public int locked { get; set; }
        public int edited { get; set; }
        public int disabled { get; set; }
        public int deleted { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy, which carries the password and token strings along.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
