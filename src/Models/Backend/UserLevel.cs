/*
 * Maps a user_level row that pairs an integer level with a title of up to 128 characters.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Backend
{
    [Table("user_level")]
    public class UserLevel
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        public int level { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? title { get; set; }

        /// <summary>
        /// Shallow copy. The class does not declare ICloneable.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
