/*
 * Stores one thyaga_transaction row. It holds the request's trace, country, currency and amount, a
 * message, receiver and sender names, product and theme ids and delivery choices. Card payment,
 * thyaga payment and ipg void groups follow, each recording time, status and ids. The card payment
 * and ipg void fields match EchannellingTransaction in name and type. No logic lives here.
 */
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Transaction;

[Table("thyaga_transaction")]
public class ThyagaTransaction : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string trace { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string country { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string currency_code { get; set; }
    public double amount { get; set; }
    [Column(TypeName = "varchar(512)")]
    public string message { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string mobile_number { get; set; }
    public int product_id { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string receiver_name { get; set; }
    /// <summary>
    /// send_at is the only nullable DateTime in the class, so a row can leave it empty. send_later
    /// is a separate bool, and nothing here checks that the two agree.
    /// </summary>
    public DateTime? send_at { get; set; }
    public bool send_later { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string sender_name { get; set; }
    public int theme_id { get; set; }
    /// <summary>
    /// via_email and via_sms are independent bools, so both or neither may be true; no check ties
    /// them.
    /// </summary>
    public bool via_email { get; set; }
    public bool via_sms { get; set; }
    public DateTime initiated_time { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string user_type { get; set; }
    public long user_table_id { get; set; }
    /// <summary>
    /// Unlike send_at, the stage times are not nullable, so a stage that has not been reached holds
    /// DateTime.MinValue unless code assigns a value.
    /// </summary>
    public DateTime card_payment_time { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string card_payment_status { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string card_payment_description { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string ipg_transaction_id { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string card_brand { get; set; }
    public double exchange_rate_lkr { get; set; }
    public double ipg_rate { get; set; }
    public double ipg_commission { get; set; }
    public double bank_charge { get; set; }
    public double refund_commission { get; set; }
    /// <summary>
    /// beneficiary_received_amount_lkr is stored, not derived here from amount, exchange_rate_lkr
    /// or the commissions.
    /// </summary>
    public double beneficiary_received_amount_lkr { get; set; }
    public DateTime thyaga_payment_time { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string thyaga_payment_status { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string thyaga_payment_description { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string thyaga_transaction_id { get; set; }
    /// <summary>
    /// thyaga_voucher_id is kept apart from thyaga_transaction_id, and both are varchar(32) text.
    /// </summary>
    [Column(TypeName = "varchar(32)")]
    public string thyaga_voucher_id { get; set; }

    public DateTime ipg_void_payment_time { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string ipg_void_status { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string ipg_void_tran_id { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string ipg_void_description { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string ipg_void_code { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string ipg_void_message { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }
    /// <summary>
    /// Every field, including the nullable send_at, is a value type or a string, so this shallow
    /// copy is independent of the original.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
