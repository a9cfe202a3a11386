/*
 * Holds a decimal current_balance row and changes it in memory. IsPayable compares an amount with
 * the balance, Pay subtracts only when IsPayable passes, and Refund adds without any check.
 * Nothing here saves the change.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace WelreRix.Models.Transaction;

[Table("instant_ceft_balance")]
public class InstantCeftBalance : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long id { get; set; }
    public decimal current_balance { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public DateTime created_at { get; set; }
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime updated_at { get; set; }

    public object Clone() => MemberwiseClone();

    public bool IsPayable(double amount)
    {
        // Equal values pass: a balance of 50 and an amount of 50 gives true. The cast throws
        // OverflowException for NaN, infinity or values beyond decimal range.
        return (this.current_balance >= (decimal)amount);
    }

    public bool Pay(double amount)
    {
        // Example: with a balance of 100, Pay(30) leaves 70 and returns true; Pay(80) then returns
        // false and leaves 70.
        if (!this.IsPayable(amount))
        {
            return false;
        }
        this.current_balance -= (decimal)amount;
        return true;
    }

    public bool Refund(double amount)
    {
        // Refund always returns true and applies no upper bound.
        this.current_balance += (decimal)amount;
        return true;
    }
}
