/*
 * Stores one echannelling_transaction row. It holds the trace, country, currency and amount of a
 * request, the lkr charges and total, patient, hospital, doctor and appointment details, and the
 * requesting user. Separate field groups record a card payment, an ec booking and an ipg void,
 * each with its own time, status and description or id strings. The class holds values only:
 * nothing here moves a row between groups or checks one group against another.
 */
using Innofactor.EfCoreJsonValueConverter;
using System.ComponentModel.DataAnnotations.Schema;


namespace WelreRix.Models.Transaction;

[Table("echannelling_transaction")]
public class EchannellingTransaction : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string trace { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string country { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string currency_code { get; set; }
    /// <summary>
    /// amount is kept next to currency_code, while the charge fields below carry an lkr suffix.
    /// exchange_rate_lkr further down is stored but not applied here, so any conversion of amount
    /// is done by the code that fills the row.
    /// </summary>
    public double amount { get; set; }
    public double hospital_charge_lkr { get; set; }
    public double doctor_charge_lkr { get; set; }
    public double ec_charge_lkr { get; set; }
    /// <summary>
    /// total_lkr is a stored value. This class does not sum the hospital, doctor and ec charges
    /// into it, so keeping them in step rests with the writer.
    /// </summary>
    public double total_lkr { get; set; }
    [Column(TypeName = "varchar(512)")]
    public string patient_name { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string patient_mobile { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string patient_uid { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string patient_no { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string appointment_no { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string hospital_id { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string hospital_name { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string doctor_id { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string doctor_name { get; set; }
    /// <summary>
    /// The appointment day, date and start time are free text in varchar(32), and no parsing or
    /// date check happens here.
    /// </summary>
    [Column(TypeName = "varchar(32)")]
    public string appointment_day { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string appointment_date { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string start_time { get; set; }

    /// <summary>
    /// The DateTime fields are not nullable, so a stage that has not happened yet still holds a
    /// value: DateTime.MinValue unless code sets another.
    /// </summary>
    public DateTime initiated_time { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string user_type { get; set; }
    /// <summary>
    /// user_table_id and user_type are stored as plain values. No foreign key or navigation
    /// property ties them to a user table.
    /// </summary>
    public long user_table_id { get; set; }

    public DateTime card_payment_time { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string card_payment_status { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string card_payment_description { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string ipg_transaction_id { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string card_brand { get; set; }
    /// <summary>
    /// Rates, commissions and charges are doubles with binary rounding, and no money math on them
    /// is done in this class.
    /// </summary>
    public double exchange_rate_lkr { get; set; }
    public double ipg_rate { get; set; }
    public double ipg_commission { get; set; }
    public double bank_charge { get; set; }
    public double refund_commission { get; set; }
    public DateTime ec_booking_time { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string ec_booking_status { get; set; }
    [Column(TypeName = "varchar(256)")]
    public string ec_booking_description { get; set; }
    [Column(TypeName = "varchar(32)")]
    public string ec_transaction_id { get; set; }

    /// <summary>
    /// The ipg_void fields form a third group with their own time, status, transaction id,
    /// description, code and message.
    /// </summary>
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
    /// <summary>
    /// created_at is generated on insert and updated_at is computed by the database, so EF Core
    /// reads updated_at back instead of writing it.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }

    /// <summary>
    /// All fields are value types or strings, so this shallow copy is fully independent of the
    /// original.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
