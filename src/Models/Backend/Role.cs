/*
 * Maps a role row: a user type and level, a role name and its permission strings as a JSON list.
 * It also has four integer state flags and database-set id and timestamps.
 */
using Innofactor.EfCoreJsonValueConverter;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Backend
{
    [Table("role")]
    public class Role
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? user_type { get; set; }

        public int user_level { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? role_name { get; set; }

        /// <summary>
        /// Stored as one JSON value through the Innofactor converter, so the whole list is written
        /// each time the column is saved.
        /// </summary>
        [JsonField]
        [Column(TypeName = "json")]
        public List<string>? permissions { get; set; }

        public int locked { get; set; }
        public int edited { get; set; }
        public int disabled { get; set; }
        public int deleted { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy: the clone and the original share one permissions list.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
