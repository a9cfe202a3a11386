/*
 * Maps a permission row: a user type and level, a group name, a disabled flag and the permission
 * strings granted to that group. The strings are stored as one JSON column.
 */
using Innofactor.EfCoreJsonValueConverter;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Backend
{
    [Table("permission")]
    public class Permission
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? user_type { get; set; }

        public int user_level { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? group_name { get; set; }

        /// <summary>
        /// JsonField has the Innofactor converter write the whole list as JSON text and rebuild it
        /// as a list when loaded.
        /// </summary>
        [JsonField]
        [Column(TypeName = "json")]
        public List<string>? permissions { get; set; }

        public int disabled { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy: the clone shares the same permissions list, so editing the list through
        /// one edits it for both.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
