/*
 * Maps one bill payment record to the bill_transaction table for Entity Framework Core. One flat
 * row holds the request details, the card checkout result, the bill payment result and the void
 * result of the card payment. Timestamps are non-nullable DateTime fields, so a stage that never
 * ran leaves DateTime.MinValue rather than null. Clone returns a field-by-field copy of the row.
 */
using ApplicationCore.Common.Interfaces;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Transaction
{
    [Table("bill_transaction")]
    public class BillTransaction : ICloneable
    {
        /// <summary>
        /// The database assigns the key on insert, so a new instance has id 0 unless code sets it.
        /// EF Core writes the generated value back after saving.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string trace { get; set; }
        /// <summary>
        /// DefaultValue comes from System.ComponentModel and does not assign the property itself. A
        /// new instance still has a null country until code sets it.
        /// </summary>
        [DefaultValue("-")]
        [Column(TypeName = "varchar(32)")]
        public string country { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string account_number { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string currency_code { get; set; }
        public double amount { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string biller_code { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string biller_name { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string nickname { get; set; }
        public DateTime initiated_time { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string user_type { get; set; }
        public long user_table_id { get; set; }

        // ipg payment [IPG CHECKOUT RESPONSE]
        public DateTime card_payment_time { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string card_payment_status { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string card_payment_description { get; set; } // nullable
        [Column(TypeName = "varchar(32)")]
        public string ipg_transaction_id { get; set; } // nullable
        [Column(TypeName = "varchar(32)")]
        public string card_brand { get; set; } // nullable
        public double exchange_rate_lkr { get; set; }
        public double ipg_rate { get; set; }
        public double ipg_commission { get; set; }
        public double bank_charge { get; set; }
        public double refund_commission { get; set; }
        public double beneficiary_received_amount_lkr { get; set; }


        public DateTime bill_payment_time { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string bill_payment_status { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string bill_payment_description { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string bill_transaction_id { get; set; }


        public DateTime ipg_void_payment_time { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string ipg_void_status { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string ipg_void_tran_id { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string ipg_void_description { get; set; } // nullable
        [Column(TypeName = "varchar(32)")]
        public string ipg_void_code { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string ipg_void_message { get; set; } // nullable

        /// <summary>
        /// created_at is marked as generated on insert. updated_at is marked Computed, so EF Core
        /// does not write it and reads it back from the database after saves.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every field here is a value type or an immutable
        /// string, so the copy shares no mutable state. It does keep the same id and timestamps as
        /// the source, and callers receive an object they must cast.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
