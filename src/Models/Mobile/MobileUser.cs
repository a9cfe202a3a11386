/*
 * Maps a mobile_user row. It holds names, a phone number with its dial code kept apart, an
 * identifier with its type, NIC, email, password and username, a postal address, language, four
 * image references and security answers stored as JSON. It also holds the app version, wallet id,
 * token, hold text, and integer counters and flags. Only security_questions is a mutable
 * reference, so it is the one member a clone shares.
 */
using Innofactor.EfCoreJsonValueConverter;
using WelreRix.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;


namespace WelreRix.Models.Mobile
{
    [Table("mobile_user")]
    public class MobileUser : ICloneable
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? first_name { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? last_name { get; set; }

        /// <summary>
        /// The dial code has its own 15-character column, separate from phone_no.
        /// </summary>
        [Column(TypeName = "varchar(15)")]
        public string? dial_code { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? phone_no { get; set; }

        /// <summary>
        /// uid_type sits beside uid, while nic has a column of its own.
        /// </summary>
        [Column(TypeName = "varchar(32)")]
        public string? uid_type { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? uid { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? nic { get; set; }

        [Column(TypeName = "varchar(256)")]
        public string? email { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? password { get; set; }

        /// <summary>
        /// Limited to 32 characters, shorter than the 128 allowed for backend usernames.
        /// </summary>
        [Column(TypeName = "varchar(32)")]
        public string? username { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? address_line1 { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? address_line2 { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? city { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? country { get; set; }

        /// <summary>
        /// EF Core does not read this DefaultValue as a column default, so a MobileUser built in
        /// code has a null default_language unless it is set.
        /// </summary>
        [DefaultValue("en")]
        [Column(TypeName = "varchar(32)")]
        public string? default_language { get; set; }

        /// <summary>
        /// The four image columns each hold up to 512 characters, enough for a path or reference
        /// but not for image data.
        /// </summary>
        [Column(TypeName = "varchar(512)")]
        public string? user_image { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? image1 { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? image2 { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? image3 { get; set; }

        /// <summary>
        /// Stored as a single JSON array of SecurityQuestionAnswer items through the Innofactor
        /// converter. Changing one answer rewrites the whole column.
        /// </summary>
        [JsonField]
        [Column(TypeName = "json")]
        public List<SecurityQuestionAnswer>? security_questions { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? app_version { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? wallet_id { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? token { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? hold_description { get; set; }

        /// <summary>
        /// login_attempts and remaining_tran_count are counters. The remaining ints are stored as
        /// ints rather than bools, and all start at 0 when not set.
        /// </summary>
        public int resetpw { get; set; }
        public int update_profile { get; set; }
        public int login_attempts { get; set; }
        public int remaining_tran_count { get; set; }
        public int locked { get; set; }
        public int disabled { get; set; }
        /// <summary>
        /// hold is an integer beside the free-text hold_description.
        /// </summary>
        public int hold { get; set; }
        public int deleted { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy: the clone shares the same security_questions list and its items with the
        /// original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
