/*
 * Maps one CEFT transfer to the ceft_transaction table for Entity Framework Core. The row keeps
 * the request and beneficiary details, followed by one group of columns for each later stage: the
 * card checkout, the CEFT payment, the void and the refund of the card payment. Each stage has its
 * own time, status, id and description fields, and its non-nullable DateTime holds
 * DateTime.MinValue until that stage happens. ceft_try_count, refund_requested and
 * report_generated carry processing state and start at 0 and false on a new instance. Clone
 * returns a shallow copy of the whole row.
 */
using WelreRix.Models.Mobile;
using ApplicationCore.Common.Interfaces;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Transaction
{
    [Table("ceft_transaction")]
    public class CeftTransaction : ICloneable
    {
        /// <summary>
        /// Key assigned by the database on insert; it stays 0 on a new instance until saved.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string trace { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string country { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string account_number { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string account_type { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string currency_code { get; set; }
        public double amount { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string bank_code { get; set; }
        [Column(TypeName = "varchar(128)")]
        public string nickname { get; set; }
        [Column(TypeName = "varchar(128)")]
        public string beneficiary_name { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string email { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string tran_type { get; set; }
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
        /// <summary>
        /// provider_bank_code sits among the card checkout columns. The seeded IPG provider and IPG
        /// currency rows use a field of the same name.
        /// </summary>
        [Column(TypeName = "varchar(32)")]
        public string provider_bank_code { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string card_brand { get; set; } // nullable
        public double exchange_rate_initial { get; set; }
        public double exchange_rate_final { get; set; }
        public double ipg_rate { get; set; }
        public double ipg_commission { get; set; }
        public double bank_charge { get; set; }
        public double convenience_fee { get; set; }
        /// <summary>
        /// None of these rates or amounts is derived inside this class. Each is a stored double
        /// that the code filling the row must keep consistent, for example the displayed and the
        /// received LKR amounts.
        /// </summary>
        public double displayed_amount_lkr { get; set; }
        public double beneficiary_received_amount_lkr { get; set; }


        // ceft payment
        public DateTime ceft_payment_time { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string ceft_payment_status { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string ceft_payment_description { get; set; }
        /// <summary>
        /// Here ceft_transaction_id is a varchar, while CeftSettlement has a long field with the
        /// same name.
        /// </summary>
        [Column(TypeName = "varchar(32)")]
        public string ceft_transaction_id { get; set; }


        // ipg void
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


        // ipg refund
        public DateTime ipg_refund_payment_time { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string ipg_refund_status { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string ipg_refund_tran_id { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string ipg_refund_description { get; set; } // nullable
        [Column(TypeName = "varchar(32)")]
        public string ipg_refund_code { get; set; }
        [Column(TypeName = "varchar(256)")]
        public string ipg_refund_message { get; set; } // nullable

        /// <summary>
        /// Starts at 0 on a new instance; nothing in this class increments it.
        /// </summary>
        public int ceft_try_count { get; set; }
        /// <summary>
        /// Both flags are false on a new instance until set.
        /// </summary>
        public bool refund_requested { get; set; }
        public bool report_generated { get; set; }

        /// <summary>
        /// created_at is generated on insert, and updated_at is read back as database-computed
        /// after each save.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }


        /// <summary>
        /// Shallow copy. All fields are value types or strings, so the copy shares no mutable
        /// state, but it keeps the same id.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
