/*
 * Maps a mobile_device row. It holds a uid, the device name, alias and UUID, the last location,
 * three key or token strings, a last login time and integer lock, disable and delete flags.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile
{
    [Table("mobile_device")]
    public class MobileDevice
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? uid { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? device_name { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? device_alias { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? device_uuid { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? last_location { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? communication_key { get; set; }

        /// <summary>
        /// device_key allows 1024 characters, while communication_key and device_token allow 256.
        /// </summary>
        [Column(TypeName = "varchar(1024)")]
        public string? device_key { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? device_token { get; set; }

        /// <summary>
        /// Generated on add: left at its default on insert, the database fills it. Later login
        /// times reach the row only if code assigns and saves them.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime last_login_at { get; set; }

        /// <summary>
        /// Integer flags without a declared default, so a new device starts at 0 for each.
        /// </summary>
        public int locked { get; set; }
        public int disabled { get; set; }
        public int deleted { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy that includes the key and token strings.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
