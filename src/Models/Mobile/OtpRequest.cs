/*
 * Maps an otp_request row. It holds the request type, a timestamp stored as text, the code, a
 * validity duration, the device UUID, an optional email and a disabled flag.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile
{
    [Table("otp_request")]
    public class OtpRequest : ICloneable
    {
        /// <summary>
        /// Named Id rather than id, which EF Core's key convention still recognizes.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? type { get; set; }

        /// <summary>
        /// Text up to 64 characters, separate from the database-set created_at. The unit of
        /// valid_duration is not fixed by this class.
        /// </summary>
        [Column(TypeName = "varchar(64)")]
        public string? timestamp { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? otp { get; set; }

        public long valid_duration { get; set; }

        /// <summary>
        /// Allows 128 characters, while MobileDevice allows 256 for its device_uuid.
        /// </summary>
        [Column(TypeName = "varchar(128)")]
        public string? device_uuid { get; set; }

        /// <summary>
        /// The account the code was sent to, when it was sent to a registered user.
        /// </summary>
        [Column(TypeName = "varchar(128)")]
        public string? email { get; set; }

        public int disabled { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy, which carries the otp string along.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
