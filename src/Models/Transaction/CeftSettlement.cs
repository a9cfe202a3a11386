/*
 * Maps one row of the ceft_settlement_report table for Entity Framework Core. Each row pairs a
 * ceft_transaction_id with transaction and batch dates and with fc_ and lkr_ amounts, and Clone
 * returns a shallow copy of the row.
 */
using WelreRix.Models.Mobile;
using ApplicationCore.Common.Interfaces;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace WelreRix.Models.Transaction
{
    [Table("ceft_settlement_report")]
    public class CeftSettlement : ICloneable
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        /// <summary>
        /// A plain long column; no navigation property or ForeignKey attribute ties it to another
        /// entity in this class.
        /// </summary>
        public long ceft_transaction_id { get; set; }
        /// <summary>
        /// tran_type and trace carry no Column type name, so their store type is the provider's
        /// default for strings.
        /// </summary>
        public string tran_type { get; set; }
        public string trace { get; set; }
        public DateTime tran_date { get; set; }
        public DateTime batch_date { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string currency_code { get; set; }
        [Column(TypeName = "varchar(32)")]
        public string account_number { get; set; }
        public double fc_amount { get; set; }
        public double fc_commission { get; set; }
        public double fc_net_amount { get; set; }
        public double fc_rate { get; set; }
        public double lkr_amount { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }


        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
