/*
 * Maps a saved_billers row. It holds the owner's user type and table id, an account number, biller
 * code and name, a nickname, four input rules and integer state flags.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile
{
    [Table("saved_billers")]
    public class SavedBiller : ICloneable
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? user_type { get; set; }

        /// <summary>
        /// A bare Int64 with no foreign key declared; user_type is stored beside it.
        /// </summary>
        public Int64 user_table_id { get; set; }

        /// <summary>
        /// Limited to 32 characters, as are the biller code and the nickname.
        /// </summary>
        [Column(TypeName = "varchar(32)")]
        public string? account_number { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? biller_code { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? biller_name { get; set; }

        [Column(TypeName = "varchar(32)")]
        public string? nickname { get; set; }

        /// <summary>
        /// These four ints match BillerValidation's fields by name, written in snake_case.
        /// </summary>
        public int min_length { get; set; }
        public int max_length { get; set; }
        public int is_number { get; set; }
        public int is_mobile { get; set; }

        public int locked { get; set; }
        public int disabled { get; set; }
        public int deleted { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy through ICloneable. All members are value types or strings, so nothing
        /// mutable is shared.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
